using System.IO;

namespace PelteRex.CommonResources
{
    public static class SystemFileProperties
    {
        /// <summary>
        /// Removes ReadOnly flag, if present.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void RemoveReadOnlyFlag(string path)
        {
            // Does nothing for a missing path or for a file that is not read-only.
            if (File.Exists(path))
            {
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                    File.SetAttributes(path, attributes);
                } 
            }
        }

        /// <summary>
        /// Removes the attribute.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="attributesToRemove">The attributes to remove.</param>
        /// <returns></returns>
        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // Clears only the given bits. Example: ReadOnly | Archive becomes Archive.
            return attributes & ~attributesToRemove;
        }
    }
}
