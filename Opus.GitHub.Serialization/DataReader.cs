/*
 * Deserializes a JSON array in a file into a sequence of T with DataContractJsonSerializer. T's
 * data-contract attributes map the JSON keys to its members.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Opus.GitHub.Serialization
{
    public class DataReader<T>
    {
        public virtual IEnumerable<T> ReadFrom(string file)
        {
            IEnumerable<T> obj = null;

            using (FileStream fs = File.OpenRead(file))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(IEnumerable<T>));
                // Yields null if the result is not an IEnumerable<T>. The using block closes the
                // file stream even if ReadObject throws.
                obj = ser.ReadObject(fs) as IEnumerable<T>;
            }
            
            return obj;
        }
    }
}
