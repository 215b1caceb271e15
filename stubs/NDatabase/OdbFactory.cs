// Stand-in for the NDatabase object database (not served by the NuGet registry here): only the
// members this project calls, keeping the stored objects in the XML file that the path names.
using NDatabase.Api;

namespace NDatabase
{
    public static class OdbFactory
    {
        /// <summary>
        /// Opens the database file, creating it and its folder when they are missing.
        /// </summary>
        public static IOdb Open(string fileName)
        {
            return new Odb(fileName);
        }
    }
}
