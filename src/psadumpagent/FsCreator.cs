using System.IO;

namespace psadumpagent
{
    /// <summary>
    /// Names the folders and content files of dump objects.
    /// </summary>
    public class FsCreator
    {
        /// <summary>
        /// The object's folder in the dump: its type name in lower case and plural, then its name,
        /// e.g. "sites/example.com".
        /// </summary>
        public string GetObjectPath(object obj)
        {
            string typeDir = obj.GetType().Name.ToLowerInvariant() + "s";
            string name = getName(obj);
            return name == null ? typeDir : Path.Combine(typeDir, name);
        }

        /// <summary>
        /// prefix_name followed by suffix, e.g. "attaches_example.com"; with fullPath it is put in
        /// the object's folder.
        /// </summary>
        public string GetObjectContentFileName(object obj, string prefix, string suffix, bool fullPath)
        {
            string name = getName(obj);
            string fileName = (name == null ? prefix : prefix + "_" + name) + suffix;
            return fullPath ? Path.Combine(GetObjectPath(obj), fileName) : fileName;
        }

        static string getName(object obj)
        {
            System.Reflection.FieldInfo nameField = obj.GetType().GetField("name");
            return nameField == null ? null : nameField.GetValue(obj) as string;
        }
    }
}
