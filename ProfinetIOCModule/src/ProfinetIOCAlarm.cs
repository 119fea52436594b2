/*
 * Describes one alarm that the native wrapper passes by value to the registered alarm callback:
 * the handle of the opened connection, an address, the alarm kind and priority, and the device,
 * slot and subslot it concerns.
 */
namespace ProfinetIOCModule
{
    public struct ProfinetIOCAlarm
    {
        /// <summary>
        /// The generator's static callback uses this as the key to find the instance that opened
        /// the handle, and it drops alarms whose handle matches no instance.
        /// </summary>
        public uint Handle;
        public uint Address;
        public AlarmType Type;
        public AlarmPrio Priority;
        public ushort DeviceNum;
        public ushort SlotNum;
        public ushort SubslotNum;

        public enum AlarmType : uint
        {
            ALARM_DIAGNOSTIC = 1, 
            ALARM_PROCESS = 2,
            ALARM_PULL = 3,    
            ALARM_PLUG = 4,   
            ALARM_STATUS = 5, 
            ALARM_UPDATE = 6, 
            ALARM_REDUNDANCY = 7, 
            ALARM_CONTROLLED_BY_SUPERVISOR = 8,
            ALARM_RELEASED_BY_SUPERVISOR = 9,  
            ALARM_PLUG_WRONG = 10,    
            ALARM_RETURN_OF_SUBMODULE = 11,
            ALARM_DIAGNOSTIC_DISAPPEARS = 12, 
            ALARM_MCR_MISMATCH = 13,           
            ALARM_PORT_DATA_CHANGED = 14,     
            ALARM_SYNC_DATA_CHANGED = 15,      
            ALARM_ISOCHRONE_MODE_PROBLEM = 16,
            ALARM_NETWORK_COMPONENT_PROBLEM = 17, 
            ALARM_TIME_DATA_CHANGED = 18,         
            ALARM_UPLOAD_AND_STORAGE = 30,       
            ALARM_PULL_MODULE = 31,              

            /// <summary>
            /// These two kinds sit in a separate range above 0xFFFF, apart from the numbered kinds
            /// 1 to 31.
            /// </summary>
            ALARM_DEV_FAILURE = 0x00010000, 
            ALARM_DEV_RETURN = 0x00010001,  
        };

        public enum AlarmPrio : uint
        {
            PRIO_LOW = 0,  
            PRIO_HIGH = 1, 
        };
    }
}
