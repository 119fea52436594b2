/*
 * A SingleStorage that appends one delimited line to a file per complete set of inputs. Each line
 * is the first input's frame timestamp followed by every input's values, with enumerables expanded
 * element by element.
 */
namespace HarvesterCore
{
    using System.Collections;
    using System.IO;
    using System.Linq;

    public class CSVWritterStorage : SingleStorage 
    {
        private StreamWriter file;
        private string delim;

        public CSVWritterStorage(string name, int id, int inputs, int primarySourceInput, string filename, string delim) 
        : base(name, id, primarySourceInput) 
        {
            // StreamWriter(filename) overwrites an existing file, and the writer stays open for
            // the object's life.
            this.file = new StreamWriter(filename);
            this.delim = delim;

            for(int i = 0; i < inputs; i++) 
            {
                CreateInput(string.Format("in-{0}", i));
            }
        }

        protected override void OnNewData(SinkModule module) 
        {
            // A row takes one frame from every input, so it waits until each input holds one.
            lock (file)
            {
                if (!InputModules.Values.All(input => input.HasData())) return;

                string s = string.Empty;
                foreach (var input in InputModules.Values) 
                {
                    var frame = input.GetData();
                    var obj = (object) frame.Value;
                    // Strings are excluded because they are IEnumerable of char. A byte[] {1, 2}
                    // and then a 5 with ";" give "stamp;1;2;5".
                    var data = obj is IEnumerable values && !(obj is string) ? values.Cast<object>() : new[] { obj };
 
                    if (s == string.Empty)
                    {
                        s = frame.Timestamp.ToString();
                    }

                    var value = string.Join(delim, data);
                    s = string.Join(delim, new object[] { s, value });
                }
                this.file.WriteLine(s);
                this.file.Flush();
            }
        }
    }
}
