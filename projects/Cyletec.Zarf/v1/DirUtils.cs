namespace Cyletec.Zarf.v1
{
    using System;
    using System.IO;
    using System.Text;
    using Cyletec.NDI.Utilities;
    using Cyletec.Zarf;

    internal static class DirUtils
    {
        #region random directory creation
        /// <summary>
        /// This is the alphabet for random folder names. A 7-character name gives a very large
        /// number of combinations, so collisions are rare.
        /// </summary>
        private const string s_rand_charset = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghiklmnopqrstuvwxyz";


        private static string _get_rand_string(int len)
        {
            // A non-positive length falls back to 7 characters.
            int maxSize = (len > 0) ? len : 7;

            int charset_length = DirUtils.s_rand_charset.Length;


            StringBuilder sb = new StringBuilder();
            // The shared Random instance is used so that names created close together in time do
            // not repeat because of seeding from the clock.
            Random rand = RandomSingleton.Instance;
            for (int i = 0; i < maxSize; i++)
            {
                int idx = rand.Next(charset_length);

                sb.Append(s_rand_charset[idx]);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Try to make a directory with a randomly chosen name. Try a bunch of times, then throw.
        /// </summary>
        /// <param name="root_di"></param>
        /// <returns></returns>
        internal static DirectoryInfo CreateRandomlyNamedSubDir(DirectoryInfo root_di)
        {

            int numOfTries = 0;
            while (true)
            {
                try
                {

                    // random name
                    string dirName = _get_rand_string(7);


                    // list the current contents
                    DirectoryInfo[] those_already = root_di.GetDirectories(dirName);

                    //It exists but it should not
                    if (those_already != null && those_already.Length > 0)
                    {
                        // In the tiny chance that a random folder already exists, pick another name.
                        continue;
                    }

                    // create a new subdirectory with this random name.
                    DirectoryInfo retval = root_di.CreateSubdirectory(dirName);

                    if (retval.Exists)
                    {
                        return retval;
                    }
                    // The throw is caught below, so a folder that cannot be confirmed counts as a
                    // failed try.
                    throw new DirectoryNotFoundException(string.Format(Resources.Messages.DirectoryNotFound, retval.FullName));

                }
                catch (Exception)
                {
                    // After 11 failures, whether from IO errors or from a created folder that is
                    // missing, the last exception is rethrown to the caller.
                    if (++numOfTries > 10)
                    {
                        throw;
                    }
                }
            }

        }

        #endregion

    }
}
