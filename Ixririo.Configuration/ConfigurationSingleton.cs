using System.Configuration;
using Garranix.Data;
using Garranix.Data.SqlClient;
using Garranix.Data.Configuration;
using Ixririo.Base.Data;

namespace Ixririo.Configuration
{
	/// <summary>
	/// 单例类，用来获取系统配置信息。
	/// </summary>
	public static class ConfigurationSingleton
	{
		/// <summary>
		/// 获取应用程序默认配置的数据库会话。该函数从应用程序配置文件中获取 ixririo.data.connection
		/// 指定的连接名称，获取对应的连接字符串,并创建数据库会话。
		/// </summary>
		/// <returns>返回数据库会话ISession</returns>
		public static ISession GetDefaultSession()
		{
			string cs_key = ConfigurationManager.AppSettings["ixririo.data.connection"];
			// If ixririo.data.connection is missing, or names no entry under connectionStrings,
			// the lookup returns null and reading ConnectionString throws a
			// NullReferenceException.
			string connectionString = ConfigurationManager.ConnectionStrings[cs_key].ConnectionString;
			string providerName = ConfigurationManager.ConnectionStrings[cs_key].ProviderName;
			return GetSession(providerName, connectionString);
		}

		/// <summary>
		/// 使用SQL Server数据提供程序和提供的连接字符串创建数据库会话.
		/// </summary>
		/// <param name="providerName">数据库类型</param>
		/// <param name="connectionString">连接字符串</param>
		/// <returns>返回数据库会话ISession</returns>
		public static ISession GetSession(string providerName, string connectionString)
		{
			IProvider provider;

			provider = new SqlProvider();
			ProviderConfig config = new ProviderConfig();
			config.AddConfiguration(ProviderConfig.CONNECTION_STRING, connectionString);

			// The configuration is applied before the session is built, so the DataSession always
			// receives a provider that already holds the connection string.
			provider.SetConfiguration(config);
			return new DataSession(provider);
		}
	}
}
