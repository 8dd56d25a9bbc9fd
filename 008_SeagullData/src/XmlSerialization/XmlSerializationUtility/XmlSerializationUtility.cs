using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
	public static class XmlSerializationUtility
	{
		/// <summary>
		/// Get the database connection data based on the connection name and list of already loaded database connections
		/// </summary>
		/// <param name="databaseConnections">list of loaded database connections</param>
		public static DatabaseConnectionData GetDatabaseConnectionData(this string connectionName,
			List<DatabaseConnectionData> databaseConnections, string databaseConnectionsPath, out DatabaseErrorCode errorCode, out string errorMessage)
		{
			errorCode = DatabaseErrorCode.Unknown;
			errorMessage = "";

			if (string.IsNullOrWhiteSpace(connectionName))
			{
				Log log = new Log();
				log.Assert("connection name is empty");
				return null;
			}

			if (databaseConnections == null)
			{
				Log log = new Log();
				log.Assert("null databaseConnections parameter");
				return null;
			}

			// The '@' lookup is an exact, case-sensitive match that includes the '@'. There is no
			// file fallback, and errorCode stays Unknown when no match is found.
			if (connectionName[0] == '@')
			{
				//find a match in the passed list
				DatabaseConnectionData databaseConnectionData = databaseConnections.Find(
					databaseConnectionData1 => connectionName == databaseConnectionData1.Name);

				if (databaseConnectionData != null)
				{
					errorCode = DatabaseErrorCode.None;
				}

				return databaseConnectionData;
			}

			if (string.IsNullOrWhiteSpace(databaseConnectionsPath))
			{
				DotNetLocationManager locationManager = new DotNetLocationManager();
				databaseConnectionsPath = locationManager.GetLocation("BarTender",
					"Database Connections");

				if (string.IsNullOrWhiteSpace(databaseConnectionsPath))
				{
					Log log = new Log();
					log.Assert("empty database connections path");
					return null;
				}
			}

			try
			{
				// Path.Combine can throw on invalid path characters in the name; that case reports
				// the message and leaves errorCode Unknown.
				string xmlFilePath = Path.Combine(databaseConnectionsPath, connectionName + ".xml");

				//needed to create a separate exception for when the file doesn't exist only because the other exception
				//handler will set the error code to unknown. We could deal with it here better, but this method is
				//tied to the original code still.
				if (!File.Exists(xmlFilePath))
				{
					errorCode = DatabaseErrorCode.DatabaseConnectionFileNotFound;
					return null;
				}
			}
			catch (Exception exception)
			{
				errorMessage = exception.FlattenMessage();
				return null;
			}


			// The file can still disappear after the existence check; a read error then arrives
			// through errorMessage, with errorCode left Unknown.
			DatabaseConnectionData databaseConnection =
				GetDatabaseConnectionDataFromXMLFile(Path.Combine(databaseConnectionsPath, connectionName + ".xml"), 
				ref errorMessage);

			if (databaseConnection == null)
			{
				return null;
			}

			errorCode = DatabaseErrorCode.None;
			return databaseConnection;
		}

		/// <summary>
		/// Gets the database connection data from XML file that contains the serialized contents of a
		/// Seagull.Data.XmlSerialization.DatabaseConnectionData class.
		/// </summary>
		public static DatabaseConnectionData GetDatabaseConnectionDataFromXMLFile(string xmlFile, ref string errorMessage)
		{
			XmlSerializer serializerDatabaseConnection = new XmlSerializer(typeof(DatabaseConnectionData));
			DatabaseConnectionData databaseConnectionData = null;
			string fullFile;

			//it was occasionally getting an IO error of "Sharing Violation", and so in that
			//case we'll try again upto 5 times
			for (int retryCount = 0; retryCount < 5; retryCount++)
			{
				//we read the whole file before to make sure that we don't get the file
				//open and closed in a big gap of time
				try
				{
					// Reading the whole file first keeps it open only briefly. An IOException is
					// retried up to 5 times, 250 ms apart, for at most about one second of
					// waiting.
					fullFile = File.ReadAllText(xmlFile);
					databaseConnectionData = serializerDatabaseConnection.Deserialize(new StringReader(fullFile)) as DatabaseConnectionData;

					//if we end up here, all is well and we return the result
					break;
				}
				catch (IOException exception)
				{
					// On the fifth IOException the method stops and returns that exception's
					// message.
					if (retryCount == 4)
					{
						//we finish artificially with an error message, and do not read the database file
						errorMessage = exception.FlattenMessage();
						return null;
					}

					Thread.Sleep(250);
				}
				catch (Exception ex)
				{
					//if we get any other exception, we just exit with an error message, and
					//do not read the database file
					errorMessage = ex.FlattenMessage();
					return null;

				}
			}
  

			// The as-cast yields null when the deserialized root is not a DatabaseConnectionData.
			if (databaseConnectionData == null)
			{
				Log log = new Log();
				log.Assert("error getting database connection data from xml");
				return null;
			}

			// Name always comes from the file name and overrides any Name attribute in the XML;
			// for example, "Orders.xml" gives "Orders".
			databaseConnectionData.Name = Path.GetFileNameWithoutExtension(xmlFile);

			string credentials = string.Empty;
			string connectionString = databaseConnectionData.ConnectionString;

			if (DatabaseUtility.GetConnectionStringWithEncryptedCredentials(databaseConnectionData.Type, ref connectionString, ref credentials))
			{
				// Stored Credentials are replaced only when the call succeeds and returns
				// non-blank text.
				if (!string.IsNullOrWhiteSpace(credentials))
				{
					databaseConnectionData.Credentials = credentials;
				}
			}

			//see if we need to convert the connection string from Jet to Ace
			if (Environment.Is64BitProcess && databaseConnectionData.Type == ConnectionType.Excel
				|| databaseConnectionData.Type == ConnectionType.Access)
			{
				string connectionStringCopy = databaseConnectionData.ConnectionString;

				// The conversion works on a copy, so the stored string changes only when the
				// conversion reports success.
				if (DatabaseUtility.ConvertJetToAce(ref connectionStringCopy))
				{
					databaseConnectionData.ConnectionString = connectionStringCopy;
				}
			}

			return databaseConnectionData;
		}
	}


	public static class DatabaseConnectionDataExtensions
	{
		/// <summary>
		/// Try to get credentials from the cache if they're not already set.
		/// </summary>
		public static string GetCredentials(this DatabaseConnectionData databaseConnectionData)
		{
			if (databaseConnectionData == null)
			{
				Log log = new Log();
				log.Assert("null parameter");
				return null;
			}

			if (string.IsNullOrWhiteSpace(databaseConnectionData.Credentials))
			{
				string credentials;

				DatabaseCredentialCacheSingleton.Instance.GetCredentials(databaseConnectionData.ConnectionString, out credentials);

				return credentials;
			}
			else
			{
				return databaseConnectionData.Credentials;
			}
		}
	}
}
