/*
 * Points storage at the directory configured in Paths.StoragePath, building a new DirectoryPath on
 * every read of Path.
 */
using System;
using System.IO;
using ExchangeBookingSyncService.Configuration;
using Tallerel.IO;
using CalteRo;
using QuabeLio.Descriptors;
using static System.String;

namespace ExchangeBookingSyncService.Ews
{
	public class EwsStoragePathProvider : IStoragePathProvider
	{
		#region Properties

		public DirectoryPath Path => new DirectoryPath(Paths.StoragePath);

		#endregion
	}
}
