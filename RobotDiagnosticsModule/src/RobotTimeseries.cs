/*
 * A generic list type with no members beyond those of List.
 */
using System.Collections.Generic;

namespace RobotDiagnosticsModule
{
    public class RobotTimeseries<T> : List<T>
    {
        public RobotTimeseries() : base() { }
    }
}
