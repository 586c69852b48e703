/*
 * Keeps a kiosk device's configuration and event logs in JSON files under the local application
 * data folder, and exchanges them with a remote SQL Server database. During setup,
 * SaveTablesDataAsJson copies the device's configuration tables into one file per table. Later,
 * GetDevice rebuilds a DeviceModel from those files through ReadTableDataFromJson without
 * contacting the server. Usage and accounting records are appended to local JSON arrays by
 * WriteToJsonFile and later pushed by SyncDatabase, which removes each uploaded or already-present
 * record from its file; both take the same lock. Barcode, QR, virtual POS, printed-image and
 * device-status calls go straight to the server instead, and most of them log and swallow their
 * exceptions.
 */
using AForge.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelfUI.Enums;
using SelfUI.Models;
using SelfUI.View;
using SelfUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;

namespace SelfUI.Handlers
{
	/// <summary>
	/// Static, so the connection string, the data folder and the lock below are shared by every
	/// caller in the process.
	/// </summary>
	public static class DatabaseHandler
	{
		/// <summary>
		/// Read from the "Remote" entry of the application config, with the inline value used when
		/// that entry is absent. The inline value sets a 3-second connection timeout, so each Open
		/// below fails quickly when the server is unreachable, and the surrounding catch blocks
		/// then log the failure.
		/// </summary>
		public static readonly string remoteConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Remote"]?.ConnectionString ?? "Data source=203.0.113.10;initial catalog=DB_SELFUI;persist security info=True;user id=YOUR_DB_USER;password=YOUR_DB_PASSWORD;trustservercertificate=True;MultipleActiveResultSets=True;Connection Timeout=3;";

        #region Json Methods

        /// <summary>
        /// Every table file is "&lt;table&gt;.json" in this folder. Only SaveTablesDataAsJson
        /// creates the folder.
        /// </summary>
        public static readonly string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelfUI", "Settings");
		/// <summary>
		/// Serializes WriteToJsonFile's read-append-rewrite against SyncDatabase's
		/// read-upload-rewrite, so neither overwrites the other's changes to the same file within
		/// this process.
		/// </summary>
		private static readonly object _lockObject = new object();

        #region Setup

        /// <summary>
        /// Reuses one open connection for every table and overwrites the matching local file. There
        /// is no catch, so a failed Open or Fill propagates to the caller; files already written
        /// keep their new contents and the rest keep their old ones.
        /// </summary>
        [LogAspect]
        public static void SaveTablesDataAsJson(int deviceId)
		{
			// Files are written in this order. TB_LOG_CALLCENTER is listed so that its local file
			// is seeded from the server only when no local file exists yet.
			var tableNames = new List<string>
		{
			"TB_DEVICE",
			"TB_DEVICE_CAMERA",
			"TB_DEVICE_COUNTRY",
			"TB_DEVICE_DOCUMENT",
			"TB_DEVICE_LANGUAGE",
			"TB_DEVICE_LIGHT",
			"TB_DEVICE_MENU",
			"TB_DEVICE_MENU_PAPER",
			"TB_DEVICE_MENU_PAYMENT",
			"TB_DEVICE_PRINTER",
			"TB_MENU",
            "TB_LOG_CALLCENTER"
		};

			using (SqlConnection connection = new SqlConnection(remoteConnectionString))
			{
				connection.Open();

				foreach (var tableName in tableNames)
				{
					string query;

					// Cihaz ID'ye göre değişken sorgular
					if (tableName == "TB_DEVICE")
					{
						// TB_DEVICE is filtered by its own Id, which yields the single row that
						// GetDevice and GetDeviceId read as Rows[0].
						query = $"SELECT * FROM {tableName} WHERE Id = {deviceId}";
					}
					else if (tableName == "TB_DEVICE_MENU_PAPER" || tableName == "TB_DEVICE_MENU_PAYMENT")
					{
						// Paper and payment rows are reached through the device's menu rows. For
						// example, if device 7 owns TB_DEVICE_MENU rows with Id 31 and 32, this
						// keeps the rows whose DeviceMenuId is 31 or 32.
						query = $"SELECT * FROM {tableName} WHERE DeviceMenuId IN (SELECT Id FROM TB_DEVICE_MENU WHERE DeviceId = {deviceId})";
					}
					else if (tableName == "TB_MENU")
					{
						// The whole menu catalogue is copied. GetDevice looks up each device
						// menu's Name and OrderIndex in it by Id.
						query = $"SELECT * FROM {tableName}";
					}
					else
					{
						// The remaining per-device tables carry a DeviceId column directly.
						query = $"SELECT * FROM {tableName} WHERE DeviceId = {deviceId}";
					}

					var command = new SqlCommand(query, connection);
					var adapter = new SqlDataAdapter(command);

					var dataTable = new DataTable();
					// The connection is already open, so Fill uses it and leaves it open for the
					// next table.
					adapter.Fill(dataTable);

					// Newtonsoft writes the DataTable as an array of row objects keyed by column
					// name. ReadTableDataFromJson turns that array back into a table, inferring
					// column types from the JSON values, for example integers as Int64. This is
					// why readers convert with Convert.ToInt32 rather than casting.
					var json = JsonConvert.SerializeObject(dataTable, Formatting.Indented);

					// JSON dosyasını kaydedeceğimiz yolu belirle
					if (!Directory.Exists(dataPath))
						Directory.CreateDirectory(dataPath);

					var filePath = Path.Combine(dataPath, $"{tableName}.json");
					// A local call-centre file holds entries not yet uploaded, so it is kept.
					if (tableName == "TB_LOG_CALLCENTER" && File.Exists(filePath))
						continue;
					// Replaces the file's whole contents with the server's current rows.
					File.WriteAllText(filePath, json);
				}
			}
		}

		/// <summary>
		/// Returns null when the file does not exist. Malformed JSON makes DeserializeObject throw,
		/// and that exception reaches the caller.
		/// </summary>
		[LogAspect]
		public static DataTable ReadTableDataFromJson(string tableName)
		{
			// JSON dosyasını okuyalım
			var filePath = Path.Combine(dataPath, $"{tableName}.json");

			if (!File.Exists(filePath))
				return null;

			var json = File.ReadAllText(filePath);

			// JSON verisini DataTable'a dönüştürelim
			var dataTable = JsonConvert.DeserializeObject<DataTable>(json);

			return dataTable;
		}

		/// <summary>
		/// Stamps the device row with the current local time and the value from
		/// AnydeskHandler.GetAnydeskId. Any failure, including one from that lookup, is only
		/// logged.
		/// </summary>
		[LogAspect]
		public static void UpdateDevice(DeviceModel device)
		{
			try
			{
				// Read before the connection is opened, so an exception here also lands in the
				// catch below.
				var anydesk = AnydeskHandler.GetAnydeskId();

				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// Define the SQL UPDATE query
					var query = @"UPDATE TB_DEVICE SET Updated = @Updated, Anydesk = @Anydesk WHERE Id = @Id";

					using (var command = new SqlCommand(query, connection))
					{
						// Add parameters to the query
						command.Parameters.AddWithValue("@Updated", DateTime.Now); // Update current date
						command.Parameters.AddWithValue("@Anydesk", anydesk);
						command.Parameters.AddWithValue("@Id", device.Id);

						// Execute the query and check the result
						var rowsAffected = command.ExecuteNonQuery();

						// Optionally log the result
						if (rowsAffected == 0)
							LogHandler.Log($"Device with ID {device.Id} not found.", false);
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while updating the device: " + ex.Message, false);
			}
		}

		/// <summary>
		/// Polls the server-side restart flag. When the flag is set, it clears the flag, schedules
		/// a relaunch of this executable and asks the application to exit.
		/// </summary>
		[LogAspect]
		public static void CheckExeRestart(DeviceModel device)
		{
			try
			{
				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// Define the SQL SELECT query to check IsExeNeedRestart
					var query = "SELECT IsExeNeedRestart FROM TB_DEVICE WHERE Id = @Id";

					using (var command = new SqlCommand(query, connection))
					{
						command.Parameters.AddWithValue("@Id", device.Id);

						// Execute the query and get the result
						var result = command.ExecuteScalar();

						// ExecuteScalar gives null when no row matches. A bit column comes back as
						// bool, and Convert.ToInt32(true) is 1. A NULL flag arrives as DBNull, and
						// converting it throws, which the catch logs.
						if (result != null && Convert.ToInt32(result) == 1)
						{
							// Define the SQL UPDATE query to set IsExeNeedRestart to 0
							var updateQuery = "UPDATE TB_DEVICE SET IsExeNeedRestart = 0, Updated = @Updated WHERE Id = @Id";

							using (var updateCommand = new SqlCommand(updateQuery, connection))
							{
								updateCommand.Parameters.AddWithValue("@Updated", DateTime.Now);
								updateCommand.Parameters.AddWithValue("@Id", device.Id);

								// Execute the update query
								updateCommand.ExecuteNonQuery();
							}

							// Restart the application
							new Thread(() =>
							{
								Thread.Sleep(5000);
								Process.Start(Application.ExecutablePath);
							}).Start();

							// Application.Exit closes the message loops and forms but does not
							// stop this method; execution still returns normally through the using
							// blocks.
							Application.Exit();
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while checking restart status: " + ex.Message, false);
			}
		}

		[LogAspect]
		public static void UpdateVersion(DeviceModel device)
		{
			try
			{
				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// Define the SQL UPDATE query
					var query = "UPDATE TB_DEVICE SET Version = @Version WHERE Id = @Id";
					var rowsAffected = 0;

					using (var command = new SqlCommand(query, connection))
					{
						// Add parameters to the query
						command.Parameters.AddWithValue("@Version", GetExecutingAssemblyVersion());
						command.Parameters.AddWithValue("@Id", device.Id);

						// Execute the query and check the result
						rowsAffected =  command.ExecuteNonQuery();

						if (rowsAffected == 0)
						{
							// Log if the device was not found (rowsAffected = 0)
							LogHandler.Log($"Device with ID {device.Id} not found.", false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while updating the device version: " + ex.Message, false);
			}
		}

		/// <summary>
		/// Stores count exactly as given, with no range check, in RemainPaper.
		/// </summary>
		[LogAspect]
		public static void UpdatePaper(DeviceModel device, int count)
		{
			try
			{
				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// Define the SQL UPDATE query
					var query = "UPDATE TB_DEVICE SET RemainPaper = @RemainPaper WHERE Id = @Id";
					var rowsAffected = 0;

					using (var command = new SqlCommand(query, connection))
					{
						// Add parameters to the query
						command.Parameters.AddWithValue("@RemainPaper", count);
						command.Parameters.AddWithValue("@Id", device.Id);

						// Execute the query and check the result
						rowsAffected = command.ExecuteNonQuery();

						if (rowsAffected == 0)
						{
							// Log if the device was not found (rowsAffected = 0)
							LogHandler.Log($"Device with ID {device.Id} not found.", false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while updating the device paper count: " + ex.Message, false);
			}
		}

		/// <summary>
		/// Returns the discount entry for a code that is valid for menuId, or null when the code is
		/// not found, is inactive, or any error occurs. A few fixed codes are answered before any
		/// database access.
		/// </summary>
		[LogAspect]
		public static BarcodeModel CheckBarcode(int menuId, string barcode)
		{
			try
			{
                // This fixed code gives a 100 discount with Id 0. Because the Id is 0, UseBarcode
                // returns at once and nothing is deactivated.
                if (barcode == "*****")
					return new BarcodeModel { Barcode = "*****", Discount = 100, Id = 0, IsActive = 1 };

				// Gives the same result, but only on the device with this exact DeviceName. The
				// returned Barcode is the first fixed code, so AddBarcode later skips logging it.
				if (barcode == "115115" && MainViewModel.Instance.Device.DeviceName == "Tamsin")
					return new BarcodeModel { Barcode = "*****", Discount = 100, Id = 0, IsActive = 1 };

                // Matched case-insensitively. It sets a campaign flag, then blurs the screen and
                // pauses the remaining-time counter while the modal popup is open, because
                // ShowDialog blocks until the popup is closed. It returns a non-null entry with
                // discount 0 and an empty Barcode instead of null.
                if (barcode.ToLower() == "zennoza")
				{
					MainViewModel.Instance.IsZennozaCampainActive = true;
					MainViewModel.Instance.BlurRadius = 10;
					MainViewModel.Instance.IsRemainTimeEnable = false;
					var zennozaPopup = new CampainPopup(LanguageViewModel.Instance.Translate("ZennozaCampaignActivated"));
					zennozaPopup.ShowDialog();
					MainViewModel.Instance.IsRemainTimeEnable = true;
					MainViewModel.Instance.BlurRadius = 0;
					MainViewModel.Instance.NextMenuPage();
					return new BarcodeModel { Barcode = "", Discount = 0, Id = 0, IsActive = 1 };
				}

                // Applies only to devices in one group. Unlike the previous branch, it does not
                // advance to the next menu page.
                if(barcode == "0000" && MainViewModel.Instance.Device.Group == GROUP_TYPES.CARIBOU)
				{
					MainViewModel.Instance.IsCaribouCampainActive = true;
					MainViewModel.Instance.BlurRadius = 10;
					MainViewModel.Instance.IsRemainTimeEnable = false;
					var caribouPopup = new CampainPopup(LanguageViewModel.Instance.Translate("CaribouCampaignActivated"));
					caribouPopup.ShowDialog();
					MainViewModel.Instance.IsRemainTimeEnable = true;
					MainViewModel.Instance.BlurRadius = 0;
					return new BarcodeModel { Barcode = "", Discount = 0, Id = 0, IsActive = 1 };
				}

				// Both sides are lowercased, so an input "AbC1" matches a stored "abc1". Only
				// active codes for this menu are considered.
				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// SQL sorgusu, parametrelendirilmiş
					var query = @"
                        SELECT Id, Barcode, Discount, IsActive 
                        FROM TB_BARCODE 
                        WHERE LOWER(Barcode) = LOWER(@barcode) AND MenuId = @menuId
                        AND IsActive = 1";

					using (var command = new SqlCommand(query, connection))
					{
						command.Parameters.AddWithValue("@barcode", barcode);
						command.Parameters.AddWithValue("@menuId", menuId);
                        // This 3-second limit applies to query execution and is separate from the
                        // connection timeout. When it expires, SqlException is thrown and the
                        // first catch handles it.
                        command.CommandTimeout = 3;

						using (var reader = command.ExecuteReader())
						{
							// Barkod bulunup bulunmadığını kontrol et
							if (reader.Read())
							{
								LogHandler.Log($"Barcode found: {reader["Barcode"]} (ID: {reader["Id"]}) for menu ID: {menuId}.", false);

								// The casts expect int columns. A NULL or a different type throws
								// InvalidCastException, and the general catch turns that into
								// null.
								return new BarcodeModel
								{
									Id = (int)reader["Id"],
									Barcode = (string)reader["Barcode"],
									Discount = (int)reader["Discount"],
									IsActive = (int)reader["IsActive"]
								};
							}
							else
							{
								LogHandler.Log($"Barcode '{barcode}' not found or not active for menu ID: {menuId}.", false);
							}
						}
					}
				}

				// Barkod bulunamadıysa null dön
				return null;
			}
			catch (SqlException ex)
			{
				LogHandler.Log($"SQL error while checking barcode '{barcode}' for menu ID: {menuId}: {ex.Message}", false);
				return null; // Hatalı durumlarda null döndür
			}
			catch (TimeoutException ex)
			{
				LogHandler.Log($"Timeout while accessing barcode '{barcode}' for menu ID: {menuId}: {ex.Message}", false);
				return null; // Hatalı durumlarda null döndür
			}
			catch (Exception ex)
			{
				LogHandler.Log($"General error while checking barcode '{barcode}' for menu ID: {menuId}: {ex.Message}", false);
				return null; // Hatalı durumlarda null döndür
			}
		}

		/// <summary>
		/// Deactivates an active code by Id, then appends an accounting record for its use. An Id
		/// that is unknown or already inactive stops before anything is written, so a code is
		/// recorded at most once per activation.
		/// </summary>
		[LogAspect]
		public static void UseBarcode(int barcodeId)
		{
			// Id 0 comes from the fixed codes in CheckBarcode, which have no database row.
			if (barcodeId == 0)
				return;

			try
			{
                using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					// Barkodu pasif hale getirmek için SQL sorgusu
					var selectQuery = @"
                        SELECT Barcode, IsActive 
                        FROM TB_BARCODE 
                        WHERE Id = @barcodeId AND IsActive = 1";

					string barcode = null;

					using (var selectCommand = new SqlCommand(selectQuery, connection))
					{
						selectCommand.Parameters.AddWithValue("@barcodeId", barcodeId);
						using (var reader = selectCommand.ExecuteReader())
						{
							// The text is kept only for the accounting record that AddBarcode
							// writes after the update.
							if (reader.Read())
							{
								barcode = reader["Barcode"].ToString();
							}
							else
							{
								LogHandler.Log($"Barcode ID: {barcodeId} not found or is not active.", false);
								return; // Barkod bulunamadı veya aktif değilse işlemi sonlandır.
							}
						}
					}

					// Barkodu pasif hale getirmek (IsActive = 0)
					var updateQuery = @"
                        UPDATE TB_BARCODE 
                        SET IsActive = 0 
                        WHERE Id = @barcodeId";

					// If this update throws, the catch skips AddBarcode, so no accounting record
					// exists for a code that was not deactivated.
					using (var updateCommand = new SqlCommand(updateQuery, connection))
					{
						updateCommand.Parameters.AddWithValue("@barcodeId", barcodeId);
						updateCommand.ExecuteNonQuery();
					}

					// The device and menu come from the current MainViewModel state, and the type
					// label is fixed.
					AddBarcode(MainViewModel.Instance.Device.Id, MainViewModel.Instance.Menu.Name, barcode, "JALRAFEN");
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log($"An error occurred while using barcode ID: {barcodeId}, {ex.Message}", false);
			}
		}

		/// <summary>
		/// Reports the version of the assembly that contains this code, as a four-part string.
		/// </summary>
		[LogAspect]
		public static string GetExecutingAssemblyVersion()
		{
			// Retrieve the version of the executing assembly
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			return version;
		}

        #endregion Setup

        #region Accounting

        /// <summary>
        /// Each log file holds one JSON array. The method reads the whole array, appends one record
        /// and rewrites the file, so the cost grows with the number of records not yet synced. It
        /// does not create the folder; if the folder is missing, the write throws and the error is
        /// only logged.
        /// </summary>
        [LogAspect]
        private static void WriteToJsonFile(string fileName, object data)
		{
			try
			{
				string filePath = Path.Combine(dataPath, $"{fileName}.json");

				lock (_lockObject)
				{
					List<object> existingData;

					if (File.Exists(filePath))
					{
						string existingContent = File.ReadAllText(filePath);
						// An empty file or a literal null deserializes to null, which becomes an
						// empty list. Malformed content throws instead, so this record is not
						// written and only the error is logged.
						existingData = JsonConvert.DeserializeObject<List<object>>(existingContent) ?? new List<object>();
					}
					else
					{
						existingData = new List<object>();
					}

					existingData.Add(data);
					File.WriteAllText(filePath, JsonConvert.SerializeObject(existingData, Formatting.Indented));
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred while writing to JSON file. " + ex.Message, false);
			}
		}

        [LogAspect]
        public static void AddBarcode(int deviceId, string menu, string barcode, string barcodeType)
        {
            // The fixed codes from CheckBarcode are never logged as accounting entries.
            if (barcode == "*****" || barcode == "0000" || barcode == "115115")
                return;

            // SyncDatabase uses the Guid to skip records that are already on the server, so a
            // record is never inserted twice.
            Guid guid = Guid.NewGuid();

            // These property names become the JSON keys and then, in InsertRecord, the column
            // names. Renaming a property changes which server column receives the value.
            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                Menu = menu,
                Barcode = barcode,
                BarcodeType = barcodeType,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_ACCOUNTING_BARCODE", record);
        }

        /// <summary>
        /// The terminal values are stored exactly as passed, as strings. Referance is spelled this
        /// way here, and that spelling becomes the column name. menu.Name is read here, outside
        /// WriteToJsonFile's try, so a null menu throws to the caller.
        /// </summary>
        [LogAspect]
        public static void AddCreditCard(int deviceId, MenuModel menu, int price, string card, string terminal, string batch, string authorization, string date, string time, string referance, string merchant, string acquirer, string paymentType)
        {
            Guid guid = Guid.NewGuid();
            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                Menu = menu.Name,
                Price = price,
                Card = card,
                Terminal = terminal,
                Batch = batch,
                Authorization = authorization,
                Date = date,
                Time = time,
                Referance = referance,
                Merchant = merchant,
                Acquirer = acquirer,
                PaymentType = paymentType,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_ACCOUNTING_CARD", record);
        }

        /// <summary>
        /// Records a cash sale locally with the menu name and price, for upload by SyncDatabase.
        /// </summary>
        [LogAspect]
        public static void AddCash(int deviceId, MenuModel menu, int price)
        {
            Guid guid = Guid.NewGuid();
            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                Menu = menu.Name,
                Price = price,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_ACCOUNTING_CASH", record);
        }

        /// <summary>
        /// Unlike the local logs, this row is written straight to the server with the caller's
        /// guid. CheckQR later polls its Status using the same guid.
        /// </summary>
        [LogAspect]
		public static void AddQRLog(string guid, int deviceId, MenuModel menu, int price)
		{
			// The try sits inside the using, so a failed Open is caught and the connection is
			// still disposed.
			using (SqlConnection connection = new SqlConnection(remoteConnectionString))
			{
				try
				{
					connection.Open();

					// SQL sorgusu ve parametrelerin oluşturulması
					var query = @"
                            INSERT INTO TB_LOG_ACCOUNTING_QR (Guid, DeviceId, Menu, Price, Status, Created)
                            VALUES (@guid, @deviceId, @menu, @price, @status, @created)";

					using (SqlCommand command = new SqlCommand(query, connection))
					{
						// Parametrelerin doldurulması
						command.Parameters.AddWithValue("@guid", guid);
						command.Parameters.AddWithValue("@deviceId", deviceId);
						command.Parameters.AddWithValue("@menu", menu.Name);
						command.Parameters.AddWithValue("@price", price);
						// CheckQR reports success only once this Status has become 1.
						command.Parameters.AddWithValue("@status", 0); // Başlangıç durumu 0 olarak varsayılıyor
						command.Parameters.AddWithValue("@created", DateTime.Now);

						// Sorguyu çalıştırma
						command.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					// Hata durumunda loglama yapılabilir
					LogHandler.Log("An error occurred while adding QR log for ID: " + guid + ", " + ex.Message, false);
				}
			}
		}

		/// <summary>
		/// Same flow as AddQRLog, but for the virtual POS table, which CheckVPos polls.
		/// </summary>
		[LogAspect]
        public static void AddVPosLog(string guid, int deviceId, MenuModel menu, int price)
        {
			using (SqlConnection connection = new SqlConnection(remoteConnectionString))
			{
				try
				{
					connection.Open();

					// SQL sorgusu ve parametrelerin oluşturulması
					var query = @"
                            INSERT INTO TB_LOG_ACCOUNTING_VPOS (Guid, DeviceId, Menu, Price, Status, Created)
                            VALUES (@guid, @deviceId, @menu, @price, @status, @created)";

					using (SqlCommand command = new SqlCommand(query, connection))
					{
						// Parametrelerin doldurulması
						command.Parameters.AddWithValue("@guid", guid);
						command.Parameters.AddWithValue("@deviceId", deviceId);
						command.Parameters.AddWithValue("@menu", menu.Name);
						command.Parameters.AddWithValue("@price", price);
						command.Parameters.AddWithValue("@status", 0); // Başlangıç durumu 0 olarak varsayılıyor
						command.Parameters.AddWithValue("@created", DateTime.Now);

						// Sorguyu çalıştırma
						command.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					// Hata durumunda loglama yapılabilir
					LogHandler.Log("An error occurred while adding VPos log for ID: " + guid + ", " + ex.Message, false);
				}
			}
		}

		/// <summary>
		/// Records an offer sale locally with the menu name and price.
		/// </summary>
		[LogAspect]
		public static void AddOffer(int deviceId, MenuModel menu, int price)
		{
            Guid guid = Guid.NewGuid();

			var record = new
			{
				Guid = guid.ToString(),
				DeviceId = deviceId,
				Menu = menu.Name,
				Price = price,
				Created = DateTime.Now
            };

			WriteToJsonFile("TB_LOG_ACCOUNTING_OFFER", record);
		}

		/// <summary>
		/// True only when a row with this guid exists and its Status is an int equal to 1. A
		/// missing row, a NULL, a column type that arrives as something other than int (such as
		/// bool or long), or any error all give false.
		/// </summary>
		[LogAspect]
		public static bool CheckQR(string guid)
		{
			try
			{
				using (SqlConnection connection = new SqlConnection(remoteConnectionString))
				{
					connection.Open();

					// GUID'e göre Status kolonunu sorgulayan SQL sorgusu
					var query = @"
                        SELECT Status
                        FROM TB_LOG_ACCOUNTING_QR
                        WHERE Guid = @guid";

					using (SqlCommand command = new SqlCommand(query, connection))
					{
						// GUID parametresini ekle
						command.Parameters.AddWithValue("@guid", guid);

						// Sorguyu çalıştır ve Status değerini al
						var result = command.ExecuteScalar();

						// Eğer sonuç null değilse ve int türünde ise status'u döndür
						if (result != null && result is int)
						{
							// For example, a Status of 0 right after AddQRLog gives false, and a
							// Status of 1 gives true.
							int status = (int)result;
							return status == 1;
						}
					}
				}

				// Eğer bir sonuç bulunamadıysa false döndür
				return false;
			}
			catch (Exception ex)
			{
				// Hata logla
				LogHandler.Log("An error occurred while checking QR log for GUID: " + guid + ", " + ex.Message, false);
				return false;
			}
		}

		/// <summary>
		/// Mirrors CheckQR against the virtual POS table, with the same rules for false results.
		/// </summary>
		[LogAspect]
		public static bool CheckVPos(string guid)
		{
			try
			{
				using (SqlConnection connection = new SqlConnection(remoteConnectionString))
				{
					connection.Open();

					// GUID'e göre Status kolonunu sorgulayan SQL sorgusu
					var query = @"
                        SELECT Status
                        FROM TB_LOG_ACCOUNTING_VPOS
                        WHERE Guid = @guid";

					using (SqlCommand command = new SqlCommand(query, connection))
					{
						// GUID parametresini ekle
						command.Parameters.AddWithValue("@guid", guid);

						// Sorguyu çalıştır ve Status değerini al
						var result = command.ExecuteScalar();

						// Eğer sonuç null değilse ve int türünde ise status'u döndür
						if (result != null && result is int)
						{
							int status = (int)result;
							return status == 1;
						}
					}
				}

				// Eğer bir sonuç bulunamadıysa false döndür
				return false;
			}
			catch (Exception ex)
			{
				// Hata logla
				LogHandler.Log("An error occurred while checking VPos log for GUID: " + guid + ", " + ex.Message, false);
				return false;
			}
		}

		#endregion Accounting

		#region Logging

		/// <summary>
		/// Appends a boot event of the given type to the local boot log.
		/// </summary>
		[LogAspect]
		public static void AddBoot(int deviceId, string bootType)
		{
            Guid guid = Guid.NewGuid();

            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                BootType = bootType,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_BOOT", record);
        }

		/// <summary>
		/// Appends one country selection to the local usage log.
		/// </summary>
		[LogAspect]
		public static void AddCountryUsage(int deviceId, string countryCode)
		{
            Guid guid = Guid.NewGuid();

            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                CountryCode = countryCode,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_COUNTRY_USAGE", record);
        }

		/// <summary>
		/// Appends one menu selection to the local usage log.
		/// </summary>
		[LogAspect]
		public static void AddMenuUsage(int deviceId, string menu)
		{
            Guid guid = Guid.NewGuid();

            var record = new
            {
                Guid = guid.ToString(),
                DeviceId = deviceId,
                Menu = menu,
                Created = DateTime.Now
            };

            WriteToJsonFile("TB_LOG_MENU_USAGE", record);
        }

		/// <summary>
		/// Keyed by DeviceName rather than DeviceId. This file may also hold rows seeded by
		/// SaveTablesDataAsJson; SyncDatabase drops any whose Guid is already on the server instead
		/// of inserting them again.
		/// </summary>
		[LogAspect]
		public static void AddCallCenterLog(string deviceName, string message)
		{
			Guid guid = Guid.NewGuid();

			var record = new
			{
				Guid = guid.ToString(),
				DeviceName = deviceName,
				Message = message,
				Created = DateTime.Now
			};

			WriteToJsonFile("TB_LOG_CALLCENTER", record);
		}
		#endregion Logging

		#region Printed

		/// <summary>
		/// Written directly to the server. Any failure is only logged, and nothing is queued
		/// locally for retry.
		/// </summary>
		[LogAspect]
		public static void InsertPrintedLog(string deviceName, Guid guid, string menu, string imagePath, string gifPath)
		{
			try
			{
				using (var connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
				{
					connection.Open();

					var query = @"
                INSERT INTO TB_LOG_PRINTED (Guid, DeviceName, Menu, ImagePath, GifPath, Created)
                VALUES (@Guid, @DeviceName, @Menu, @ImagePath, @GifPath, @Created)";

					using (var command = new SqlCommand(query, connection))
					{
						// Passing a Guid value makes AddWithValue send a uniqueidentifier
						// parameter rather than text.
						command.Parameters.AddWithValue("@Guid", guid);
						command.Parameters.AddWithValue("@DeviceName", deviceName);
						command.Parameters.AddWithValue("@Menu", menu);
						command.Parameters.AddWithValue("@ImagePath", imagePath);
						command.Parameters.AddWithValue("@GifPath", gifPath);
						command.Parameters.AddWithValue("@Created", DateTime.Now);

						var rowsAffected = command.ExecuteNonQuery();

						// A successful INSERT of one VALUES row affects one row, so 0 here means
						// nothing was stored.
						if (rowsAffected == 0)
							LogHandler.Log($"InsertPrintedImage failed for DeviceName {deviceName}.", false);
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while inserting printed image log: " + ex.Message, false);
			}
		}

        #endregion Printed 

        #region SelfUI

        /// <summary>
        /// Checks only for the device file; the other configuration files may still be missing.
        /// </summary>
        [LogAspect]
        public static bool IsDeviceJsonExists()
		{
			if (File.Exists(Path.Combine(dataPath, "TB_DEVICE.json")))
				return true;

			return false;
		}

		/// <summary>
		/// Builds the device entirely from local files. It uses the first row of the device,
		/// camera, light and printer tables. It returns null after logging when a required file is
		/// absent or the menu table is empty. Missing columns, empty tables and bad values throw,
		/// and the catch turns them into null too.
		/// </summary>
		[LogAspect]
		public static DeviceModel GetDevice()
		{
			try
			{
				// TB_DEVICE tablosundan cihaz bilgisi alınıyor
				DataTable device = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE");

				if (device == null)
				{
					LogHandler.Log("Device not found for the provided", false);
					return null;
				}

				DataTable deviceLanguages = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_LANGUAGE");

				// A device without any language rows is treated as unusable.
				if (deviceLanguages == null || deviceLanguages.Rows.Count <= 0)
				{
					LogHandler.Log($"No languages found for the device ID: {device.Rows[0]["Id"]}", false);
					return null;
				}

				// TB_DEVICE_CAMERA tablosundan kamera bilgileri alınıyor
				DataTable deviceCameras = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_CAMERA");
				if (deviceCameras == null)
				{
					LogHandler.Log($"Camera information not found for device ID: {device.Rows[0]["Id"]}", false);
					return null;
				}

				// An empty camera table makes Rows[0] throw, which ends in the catch and returns
				// null.
				CameraModel camera = new CameraModel
				{
					Type = (CAMERA_TYPES)Convert.ToInt32(deviceCameras.Rows[0]["CameraType"]),
					AEMode = deviceCameras.Rows[0]["AEMode"].ToString(),
					AvFNumber = deviceCameras.Rows[0]["AvFNumber"].ToString(),
					IsoMode = deviceCameras.Rows[0]["IsoMode"].ToString(),
					WhiteBalanceMode = deviceCameras.Rows[0]["WhiteBalanceMode"].ToString(),
					ExposureCompMode = deviceCameras.Rows[0]["ExposureCompMode"].ToString(),
					ImageQualityMode = deviceCameras.Rows[0]["ImageQualityMode"].ToString(),
					PictureStyleMode = deviceCameras.Rows[0]["PictureStyleMode"].ToString()
				};

				// TB_DEVICE_LIGHT tablosundan ışık bilgileri alınıyor
				DataTable deviceLights = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_LIGHT");
				if (deviceLights == null)
				{
					LogHandler.Log($"Light information not found for device ID: {device.Rows[0]["Id"]}", false);
					return null;
				}

				LightModel light = new LightModel
				{
					FrontPin = Convert.ToInt32(deviceLights.Rows[0]["FrontPin"]),
					BackPin = Convert.ToInt32(deviceLights.Rows[0]["BackPin"]),
					TopPin = Convert.ToInt32(deviceLights.Rows[0]["TopPin"]),
					InitPin = Convert.ToInt32(deviceLights.Rows[0]["InitPin"]),
					OpenFrontPwm = Convert.ToInt32(deviceLights.Rows[0]["OpenFrontPwm"]),
					OpenBackPwm = Convert.ToInt32(deviceLights.Rows[0]["OpenBackPwm"]),
					OpenTopPwm = Convert.ToInt32(deviceLights.Rows[0]["OpenTopPwm"]),
					OpenInitPwm = Convert.ToInt32(deviceLights.Rows[0]["OpenInitPwm"]),
					CloseFrontPwm = Convert.ToInt32(deviceLights.Rows[0]["CloseFrontPwm"]),
					CloseBackPwm = Convert.ToInt32(deviceLights.Rows[0]["CloseBackPwm"]),
					CloseTopPwm = Convert.ToInt32(deviceLights.Rows[0]["CloseTopPwm"]),
					CloseInitPwm = Convert.ToInt32(deviceLights.Rows[0]["CloseInitPwm"]),
					Type = (LIGHT_TYPES)Convert.ToInt32(deviceLights.Rows[0]["LightType"])
				};

				// TB_DEVICE_PRINTER tablosundan yazıcı bilgileri alınıyor
				DataTable devicePrinters = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_PRINTER");
				if (devicePrinters == null)
				{
					LogHandler.Log($"Printer information not found for device ID: {device.Rows[0]["Id"]}", false);
					return null;
				}

				PrinterModel printer = new PrinterModel
				{
					Type = (PRINTER_TYPES)Convert.ToInt32(devicePrinters.Rows[0]["PrinterType"]),
					MarginX = Convert.ToInt32(devicePrinters.Rows[0]["MarginX"]),
					MarginY = Convert.ToInt32(devicePrinters.Rows[0]["MarginY"])
				};

				// TB_DEVICE_LANGUAGE tablosundan dil bilgileri alınıyor
				List<LanguageModel> languages = new List<LanguageModel>();
				// Every language row becomes a LanguageModel, and the device's current Language is
				// chosen from this list further down.
				DataTable deviceLanguage = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_LANGUAGE");
				if (deviceLanguage != null && deviceLanguage.Rows.Count > 0)
				{
					foreach (DataRow row in deviceLanguage.Rows)
					{
						LanguageModel language = new LanguageModel
						{
							LanguageCode = row["LanguageCode"].ToString(),
							LanguageId = Convert.ToInt32(row["Id"])
						};
						languages.Add(language);
					}
				}

				// TB_DEVICE_MENU tablosundan menü bilgileri alınıyor
				List<MenuModel> menus = new List<MenuModel>();
				DataTable deviceMenus = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_MENU");

				// A device without menu rows is treated as unusable.
				if (deviceMenus.Rows.Count == 0)
				{
					LogHandler.Log($"No menus found for device ID: {device.Rows[0]["Id"]}", false);
					return null;
				}

				foreach (DataRow dmRow in deviceMenus.Rows)
				{
					MenuModel m = new MenuModel();

					// TB_MENU tablosundan menü bilgileri alınıyor
					var menus_local = DatabaseHandler.ReadTableDataFromJson("TB_MENU");
					// DataTable.Select filter: a device menu row with MenuId 3 builds "Id = 3" and
					// finds the catalogue entry with that Id.
					var filteredMenus = menus_local.Select($"Id = {Convert.ToInt32(dmRow["MenuId"])}");
					var menuRow = filteredMenus.FirstOrDefault();

					if (menuRow == null)
					{
						LogHandler.Log($"Menu information not found for Menu ID: {dmRow["Id"]}", false);
						return null;
					}

					m.Name = menuRow["Name"].ToString();
					m.Discount = Convert.ToBoolean(dmRow["Discount"]);
					m.Email = Convert.ToBoolean(dmRow["Email"]);
					// The menu type is the MenuId itself cast to MENU_TYPES, so catalogue Ids must
					// match the enum values.
					m.Type = (MENU_TYPES)Convert.ToInt32(dmRow["MenuId"]);
					// The translation key is the menu name plus "_Desc"; for example, Name
					// "Passport" looks up "Passport_Desc".
					m.ShortDesc = LanguageViewModel.Instance.Translate(m.Name + "_Desc");
					m.OrderIndex = Convert.ToInt32(menuRow["OrderIndex"].ToString());

					// Eğer passphoto ise, ülkesi gibi bilgileri de alınıyor
					if (m.Type == MENU_TYPES.PASSPHOTO)
					{
						DataTable deviceCountries = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_COUNTRY");
						// Countries and documents are attached only to the passport-photo menu,
						// filtered by the device's Id.
						var filteredDeviceCountries = deviceCountries.Select($"DeviceId = {Convert.ToInt32(device.Rows[0]["Id"])}");

						foreach (DataRow countryRow in filteredDeviceCountries)
						{
							CountryModel country = new CountryModel
							{
								CountryId = Convert.ToInt32(countryRow["Id"]),
								Country = countryRow["Country"].ToString(),
								CountryCode = countryRow["CountryCode"].ToString(),
								DecupeCode = countryRow["DecupeCode"].ToString(),
							};
							m.Countries.Add(country);
						}

						DataTable deviceDocuments = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_DOCUMENT");
						var filteredDeviceDocuments = deviceDocuments.Select($"DeviceId = {Convert.ToInt32(device.Rows[0]["Id"])}");
						foreach (DataRow documentRow in filteredDeviceDocuments)
						{
							DocumentModel document = new DocumentModel
							{
								DocumentId = Convert.ToInt32(documentRow["Id"]),
								Document = documentRow["Document"].ToString(),
							};
							m.Documents.Add(document);
						}
					}

					// TB_DEVICE_MENU_PAPER ve TB_DEVICE_MENU_PAYMENT bilgileri alınıyor
					DataTable deviceMenuPapers = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_MENU_PAPER");
					// Papers belong to this device menu row through DeviceMenuId, which matches
					// how SaveTablesDataAsJson selected them.
					var filteredDeviceMenuPaper = deviceMenuPapers.Select($"DeviceMenuId = {Convert.ToInt32(dmRow["Id"])}");
					foreach (DataRow paperRow in filteredDeviceMenuPaper)
					{
						PaperModel paper = new PaperModel
						{
							Count = Convert.ToInt32(paperRow["Count"]),
							Currency = paperRow["Currency"].ToString(),
							Price = Convert.ToInt32(paperRow["Price"]),
							DefaultPrice = Convert.ToInt32(paperRow["Price"])
						};
						m.Papers.Add(paper);
					}

					DataTable deviceMenuPayments = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE_MENU_PAYMENT");
					var filteredDeviceMenuPayment = deviceMenuPayments.Select($"DeviceMenuId = {Convert.ToInt32(dmRow["Id"])}");
					foreach (DataRow paymentRow in filteredDeviceMenuPayment)
					{
						PaymentModel payment = new PaymentModel
						{
							Type = (PAYMENT_TYPES)Convert.ToInt32(paymentRow["PaymentType"])
						};
						m.Payments.Add(payment);
					}

					menus.Add(m);
				}

				// OrderBy is stable, so menus with equal OrderIndex keep their file order.
				menus = menus.OrderBy(f => f.OrderIndex).ToList();

				DeviceModel deviceResult = new DeviceModel
				{
					Id = Convert.ToInt32(device.Rows[0]["Id"]),
					DeviceName = device.Rows[0]["DeviceName"].ToString(),
					Version = device.Rows[0]["Version"].ToString(),
					Waiting = Convert.ToInt32(device.Rows[0]["Waiting"]),
					Volume = Convert.ToInt32(device.Rows[0]["Volume"]),
					Language = languages.FirstOrDefault(f => f.LanguageCode == device.Rows[0]["Language"].ToString()),
					IsExeNeeedRestart = Convert.ToBoolean(device.Rows[0]["IsExeNeedRestart"]),
					IsOSNeeedRestart = Convert.ToBoolean(device.Rows[0]["IsOSNeedRestart"]),
					Suspend = Convert.ToBoolean(device.Rows[0]["Suspend"]),
					Free = Convert.ToBoolean(device.Rows[0]["Free"]),
					InitScreen = Convert.ToBoolean(device.Rows[0]["InitScreen"]),
					Theme = (THEME_TYPES)Convert.ToInt32(device.Rows[0]["ThemeType"]),
					Group = (GROUP_TYPES)Convert.ToInt32(device.Rows[0]["GroupType"]),
					SubGroupName = device.Rows[0]["SubGroupName"].ToString(),
					Languages = languages,
					Menus = menus,
					Light = light,
					Camera = camera,
					Printer = printer,
					LastUpdate = Convert.ToDateTime(device.Rows[0]["Updated"]),
					Created = Convert.ToDateTime(device.Rows[0]["Created"]),
					Location = device.Rows[0]["Location"].ToString(),
					PosType = (POS_TYPES)Convert.ToInt32(device.Rows[0]["PosType"]),
				};

				return deviceResult;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while getting the device: " + ex.Message, false);
				return null;
			}
		}

		/// <summary>
		/// Returns 0 when the device file is missing, the table is empty or any read fails.
		/// </summary>
		[LogAspect]
		public static int GetDeviceId()
		{
			try
			{
				// TB_DEVICE tablosundan cihaz bilgisi alınıyor
				DataTable device = DatabaseHandler.ReadTableDataFromJson("TB_DEVICE");

				if (device == null)
				{
					LogHandler.Log("Device id not found for the provided", false);
					return 0;
				}

				return Convert.ToInt32(device.Rows[0]["Id"]);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An unexpected error occurred while getting the device id: " + ex.Message, false);
				return 0;
			}
		}

		/// <summary>
		/// Sends one ICMP echo with a 3-second timeout to the host from the PingHost app setting,
		/// or to the inline host when the setting is absent. It returns true only for a successful
		/// reply, so a host that ignores ICMP reads as offline. An exception, such as an
		/// unresolvable name, also gives false.
		/// </summary>
		[LogAspect]
		public static bool CheckInternet()
		{
			try
			{
				using (Ping ping = new Ping())
				{
					PingReply reply = ping.Send(System.Configuration.ConfigurationManager.AppSettings["PingHost"] ?? "203.0.113.10", 3000);
					return reply.Status == IPStatus.Success;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		[LogAspect]
		public static void SyncDatabase()
		{
			// The lock that WriteToJsonFile takes, so no record is appended between reading a
			// file and writing back what is left of it.
			lock (_lockObject)
			{
				try
				{
					// Json dosyalarını SQL'e aktar
					var tableDefinitions = new List<(string TableName, string JsonFilePath)>
					{
						("TB_LOG_ACCOUNTING_BARCODE", Path.Combine(dataPath, "TB_LOG_ACCOUNTING_BARCODE.json")),
						("TB_LOG_ACCOUNTING_CARD", Path.Combine(dataPath, "TB_LOG_ACCOUNTING_CARD.json")),
						("TB_LOG_ACCOUNTING_CASH", Path.Combine(dataPath, "TB_LOG_ACCOUNTING_CASH.json")),
						("TB_LOG_ACCOUNTING_OFFER", Path.Combine(dataPath, "TB_LOG_ACCOUNTING_OFFER.json")),
						("TB_LOG_BOOT", Path.Combine(dataPath, "TB_LOG_BOOT.json")),
						("TB_LOG_COUNTRY_USAGE", Path.Combine(dataPath, "TB_LOG_COUNTRY_USAGE.json")),
						("TB_LOG_MENU_USAGE", Path.Combine(dataPath, "TB_LOG_MENU_USAGE.json")),
                        ("TB_LOG_CALLCENTER", Path.Combine(dataPath, "TB_LOG_CALLCENTER.json"))
                    };

					foreach (var (tableName, filePath) in tableDefinitions)
					{
						if (!File.Exists(filePath)) continue;

						var json = File.ReadAllText(filePath);
						// Newtonsoft returns primitive values as long, double, bool, string or
						// DateTime. AddWithValue then chooses the SQL parameter type from those
						// values.
						var records = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(json);
						if (records == null || !records.Any()) continue;

						// One connection per file. A failed Open jumps to the outer catch, which
						// ends the whole sync; the remaining files wait for the next call.
						using (var connection = new SqlConnection(remoteConnectionString))
						{
							connection.Open();

							// The loop iterates over a copy, so removing entries from records does
							// not disturb the enumeration.
							foreach (var record in records.ToList()) // Üzerinde işlem yapmak için yeniden oluştur
							{
								// A Guid already on the server means the record was inserted by an
								// earlier sync that stopped before rewriting the file. It is
								// dropped instead of being duplicated.
								if (IsRecordExists(connection, tableName, new[] { "Guid" }, record))
								{
									records.Remove(record); // Kaydı listeden çıkar
								}
								else if (InsertRecord(connection, tableName, record))
								{
									records.Remove(record); // Başarıyla gönderilen kaydı listeden çıkar
								}
							}
						}

						// Writes back only what is left. For example, 5 records with 3 inserted, 1
						// already present and 1 failed leave a file holding 1. If an exception
						// escapes the loop, this line is skipped and the file is unchanged, but
						// the Guid check keeps the already inserted ones from being duplicated
						// later.
						File.WriteAllText(filePath, JsonConvert.SerializeObject(records, Formatting.Indented));
					}
				}
				catch (Exception ex)
				{
					LogHandler.Log("An unexpected error occurred while SyncDatabase the device: " + ex.Message, false);
				}
			}
		}

		/// <summary>
		/// Only the first unique column is checked. A record without that key makes the dictionary
		/// lookup throw KeyNotFoundException.
		/// </summary>
		[LogAspect]
		private static bool IsRecordExists(SqlConnection connection, string tableName, string[] uniqueColumns, Dictionary<string, object> record)
		{
			var query = $"SELECT COUNT(1) FROM {tableName} WHERE [{uniqueColumns[0]}] = @{uniqueColumns[0]}";
			using (var command = new SqlCommand(query, connection))
			{
				command.Parameters.AddWithValue($"@{uniqueColumns[0]}", record[uniqueColumns[0]] ?? DBNull.Value);
				// COUNT(1) returns an int, so the cast holds, and any value above 0 means a
				// matching row exists.
				return (int)command.ExecuteScalar() > 0;
			}
		}

		[LogAspect]
		private static bool InsertRecord(SqlConnection connection, string tableName, Dictionary<string, object> record)
		{
			var columns = string.Join(", ", record.Keys.Select(key => $"[{key.Replace("]", "]]")}]"));
			var parameters = string.Join(", ", record.Keys.Select((key, index) => $"@p{index}"));
			var query = $"INSERT INTO {tableName} ({columns}) VALUES ({parameters})";

			using (var command = new SqlCommand(query, connection))
			{
				var index = 0;
				foreach (var kvp in record)
				{
					// A JSON null is sent as DBNull, so the column receives SQL NULL.
					command.Parameters.AddWithValue($"@p{index++}", kvp.Value ?? DBNull.Value);
				}

				// Errors are logged and reported as false instead of thrown, so SyncDatabase keeps
				// the record and moves on to the next one.
				try
				{
					command.ExecuteNonQuery();
					return true;
				}
				catch (Exception ex)
				{
					LogHandler.Log("An unexpected error occurred while InsertRecord the device: " + ex.Message, false);
					return false;
				}
			}
		}

        #endregion SelfUI

        #endregion Json Methods
    }
}
