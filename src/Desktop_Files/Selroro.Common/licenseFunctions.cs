namespace Selroro.Common
{
    public static class licenseFunctions
    {
        /// <summary>
        /// There is no registration to read, so this is always the free version.
        /// </summary>
        public static string getLicensedVersion()
        {
            return "Selroro (Free Version)";
        }
    }

    public static class Crypt
    {
        /// <summary>
        /// Decrypting a report needs a registration; without one there is no decrypted file.
        /// </summary>
        public static string DecryptFile(string fileName)
        {
            return "";
        }
    }
}
