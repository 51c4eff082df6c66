using System.Security.Cryptography;

namespace Ixririo.Base.Framework
{
    public class Crypto
    {
        /// <summary>
        /// Stays null until MD5ServiceProvider is first read.
        /// </summary>
        static MD5CryptoServiceProvider
            m_md5ServiceProvider = null;

        public static MD5CryptoServiceProvider
            MD5ServiceProvider
        {
            // Created on first read, then reused; every caller gets this same shared instance.
            get { if (m_md5ServiceProvider == null) MD5ServiceProvider = new MD5CryptoServiceProvider(); return m_md5ServiceProvider; }
            private set { m_md5ServiceProvider = value; }
        }

    }
}
