/*
 * Lists the device rows from the remote database and saves the chosen one. When the window loads,
 * it reads every row of TB_DEVICE and adds one object per row, holding Id and DeviceName, to
 * DeviceList. When the button is clicked with a row selected, that row's Id goes to
 * DatabaseHandler.SaveTablesDataAsJson, a message is shown and the process exits. Errors in either
 * step are logged and swallowed, so the window stays open.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using SelfUI.Handlers;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for BootPopup.xaml
    /// </summary>
    public partial class BootPopup : Window
    {
        public BootPopup()
        {
            InitializeComponent();
            // Uses the shared view model singleton, so bindings here see the same state as the
            // other views.
            this.DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The using blocks dispose the reader, command and connection even when a step
                // throws. Any failure, such as the connection not opening, goes to the catch, so
                // the list stays empty or only partly filled.
                using (SqlConnection connection = new SqlConnection(DatabaseHandler.remoteConnectionString))
                {
                    connection.Open();
                    LogHandler.Log("Remote database connection established successfully.");

                    string query = "SELECT * FROM TB_DEVICE";
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            LogHandler.Log("Query executed successfully. Reading data...");
                            while (reader.Read())
                            {
                                // Each item is an anonymous object, so the XAML can only reach it
                                // by the property names Id and DeviceName. If a column is NULL or
                                // of another type, GetInt32 or GetString throws and the remaining
                                // rows are not read.
                                DeviceList.Items.Add(new
                                {
                                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                                    DeviceName = reader.GetString(reader.GetOrdinal("DeviceName"))
                                });
                            }
                            LogHandler.Log("Data read and populated successfully.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"An error occurred in BootPopup Window_Loaded: {ex.Message}.");
            }
        }

        [LogAspect]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing.
            if (DeviceList.Items.Count > 0 && DeviceList.SelectedItem != null)
            {
                try
                {
                    // The item's type is anonymous and can't be named here, so dynamic resolves Id
                    // at run time.
                    dynamic selectedItem = DeviceList.SelectedItem;
                    DatabaseHandler.SaveTablesDataAsJson(selectedItem.Id);

                    MessageBox.Show("Cihaz bilgileri kaydedildi, uygulamayı tekrar başlatın");
                    // Ends the whole process at once. Nothing after this line in the click path
                    // runs.
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"An error occurred in BootPopup Button_Click: {ex.Message}");
                }
            }
        }
    }
}
