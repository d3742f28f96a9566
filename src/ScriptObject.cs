namespace PelneRix
{
    /// <summary>
    /// Thing script objects to access within script functions.
    /// </summary>
    public class ScriptObject
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        public ScriptObject(string name, object obj)
        {
            // Name is the identifier scripts use to reach Object.
            Name = name;
            Object = obj;
        }
        /// <summary>
        /// Name of the object
        /// </summary>
        public string Name;
        /// <summary>
        /// The object itself.
        /// </summary>
        public object Object;
    }
}
