using System.Configuration;

namespace ExchangeBookingSyncService.Configuration
{
	/// <summary>
	/// Configuration for Nancy Based web api/web admin
	/// </summary>
	public class ApiConfigurationElement : ConfigurationElement
	{
		#region Instance Fields/Properties

		/// <summary>
		/// Optional; when the attribute is absent the port reads as 0.
		/// </summary>
		[ConfigurationProperty("port", IsRequired = false, DefaultValue = 0)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		#endregion
	}
}
