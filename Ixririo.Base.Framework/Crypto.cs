using System.Security.Cryptography;

namespace Ixririo.Base.Framework
{
    public class Crypto
    {
        /// <summary>
        /// Stays null on each thread until that thread first reads MD5ServiceProvider.
        /// </summary>
        [System.ThreadStatic]
        static MD5CryptoServiceProvider
            m_md5ServiceProvider = null;

        public static MD5CryptoServiceProvider
            MD5ServiceProvider
        {
            // Created on a thread's first read, then reused on that thread: one instance can't hash
            // for several threads at the same time.
            get { if (m_md5ServiceProvider == null) MD5ServiceProvider = new MD5CryptoServiceProvider(); return m_md5ServiceProvider; }
            private set { m_md5ServiceProvider = value; }
        }

    }
}
