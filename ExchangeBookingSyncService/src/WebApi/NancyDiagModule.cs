/*
 * Nancy module under "diag" that reports service health and serves log files. The root route fills
 * a dynamic model with version, environment, database status, sync settings, a hash of the
 * connection string and the install path, and renders the "Diag" view. /monitorsummary returns
 * monitor diagnostics. /log and /log-archive look up a NLog target by the "name" query parameter,
 * resolve its current or rolling archive file path, and stream that file.
 */
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.IO;
using Dapper;
using ExchangeBookingSyncService.Configuration;
using ExchangeBookingSyncService.Ews;
using ExchangeBookingSyncService.Messaging;
using Nancy;
using Nancy.Responses;
using Nancy.Responses.Negotiation;
using NLog;
using NLog.Config;
using NLog.Targets;
using CalteRo;

namespace ExchangeBookingSyncService.WebApi
{
	public sealed class NancyDiagModule : NancyModule
	{
		#region Constructors

		public NancyDiagModule() : base("diag")
		{
			Get("/", _ =>
			                {
			                	dynamic model = Model;
			                	
								model.Version = Config.Version;
								model.VersionString = Config.Version.ToString();
								model.Env = DeploymentEnvironment.Instance;
								model.DbStatus = GetDbStatus();
								model.RunningInDryMode = Config.ReadSynchronizationConfiguration().DryRun;
			                	model.PerformsLocalSyncDetection = Config.ReadSynchronizationConfiguration().PerformLocalSyncDetection;
			                	// Lowercasing before hashing gives the same MD5 for connection
			                	// strings that differ only in case, so deployments can be compared
			                	// without exposing the string itself.
			                	model.DbConnectionStringHash = Config.DbConnectionString.ToLowerInvariant().ToMd5Hash();
			                	model.InstallationPath = AppDomain.CurrentDomain.BaseDirectory;
			            		
			                	// The cast to object is needed because extension-style calls
			                	// cannot take a dynamic argument without it.
			                	return Negotiate.WithModel((object)Model).WithView("Diag");
			                }
			);

			Get("/monitorsummary", _ => App.MonitorManager.GetSummaryDiagnostics() );

			Get("/log", parameters =>
			            {
			            	// With no "name" parameter the target called "log" is used; a name
			            	// that is missing or belongs to a target that is not a FileTarget
			            	// gives 404.
			            	var logName = (string)Request.Query["name"] ?? "log";
			            	var fileTarget = GetLogFileTarget(logName);

			            	if(fileTarget != null)
			            	{
			            		var filePath = GetFilePath(fileTarget);

			            		return CreateFileResponse(filePath);
			            	}

			            	return HttpStatusCode.NotFound;
			            }
			);

			Get("/log-archive", parameters =>
			                    {
			                    	var logName = (string)Request.Query["name"] ?? "log";
			                    	var fileTarget = GetLogFileTarget(logName);

			                    	if(fileTarget != null)
			                    	{
			                    		var filePath = GetArchiveFilePath(fileTarget);

			                    		return CreateFileResponse(filePath);
			                    	}

			                    	return HttpStatusCode.NotFound;
			                    }
			);
		}

		#endregion

		#region Properties

		public dynamic Model = new ExpandoObject();

		#endregion

		#region Methods

		/// <summary>
		/// Yields 404 for a null or empty path, 204 when the file does not exist yet, and otherwise
		/// a stream of the file with a MIME type taken from its file name.
		/// </summary>
		private static object CreateFileResponse(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return HttpStatusCode.NotFound;
			}

			if(!File.Exists(filePath))
			{
				// Return no content instead of not found which severely pollute the log file
				return HttpStatusCode.NoContent;
			}

			// FileShare.ReadWrite lets the file be opened while NLog still holds it open for
			// writing.
			var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			return new StreamResponse(() => file, MimeTypes.GetMimeType(Path.GetFileName(filePath)));
		}

		/// <summary>
		/// Any exception from the connection test is reported as text in the page rather than
		/// failing the diagnostics request.
		/// </summary>
		private string GetDbStatus()
		{
			try
			{
				DatabaseContext.TestConnection();

				return "OK";
			}
			catch(Exception exception)
			{
				return "ERROR: " + exception.Message;
			}
		}

		/// <summary>
		/// The file name layout is rendered with the current UTC time, so date-based names resolve
		/// to the file for the current UTC date.
		/// </summary>
		private static string GetFilePath(FileTarget fileTarget)
		{
			var logEventInfo = new LogEventInfo { TimeStamp = DateTime.UtcNow };
			return fileTarget.FileName.Render(logEventInfo);
		}

		private static FileTarget GetLogFileTarget(string logName)
		{
			var configuration = LogManager.Configuration;

			if(configuration == null)
			{
				return null;
			}

			try
			{
				// The as-cast turns targets of other kinds into null, and any lookup exception is
				// treated the same way.
				return configuration.FindTargetByName(logName) as FileTarget;
			}
			catch(Exception)
			{
				return null;
			}
		}

		private static string GetArchiveFilePath(FileTarget fileTarget)
		{
			// Only rolling numbering is handled; for other modes the null path makes
			// CreateFileResponse answer 404.
			if(fileTarget.ArchiveNumbering != ArchiveNumberingMode.Rolling)
			{
				return null;
			}

			var logEventInfo = new LogEventInfo { TimeStamp = DateTime.UtcNow };
			// Under rolling numbering, index 0 is the most recent archive, so replacing the "{#}"
			// placeholder with 0 selects it.
			return fileTarget.ArchiveFileName.Render(logEventInfo).Replace("{#}", "0");
		}

		#endregion
	}
}
