/*
 * A WPF dialog that collects five text fields and passes them to a shared SaveData object taken
 * from application resources. One button saves and closes the dialog. Another picks an Excel file
 * through a save dialog that reopens in the last folder with the last filter, then saves if
 * SaveData reports OKToSave. A third picks a template workbook.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace BrakeTest
{
    /// <summary>
    /// Interaction logic for SaveData.xaml
    /// </summary>
    public partial class SaveDataWindow : Window
    {
        public bool SaveRequired { get; private set; }
        public SaveDataWindow()
        {
            // DataContext is set before InitializeComponent so bindings resolve against the shared
            // instance. Every handler casts it back to SaveData, so the resource must be of that
            // type.
            DataContext = Application.Current.Resources["SaveData"];
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((SaveData)(DataContext)).Save(Vehicle.Text, TestName.Text, TyreSize.Text, Surface.Text, Comment.Text);
            // Setting DialogResult to true closes a window shown with ShowDialog.
            DialogResult = true;            
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            SaveFileDialog saveDialog = new SaveFileDialog();
            StringBuilder filter = new StringBuilder();
            filter.Append((string)(Application.Current.Resources["Excel 97-2003 WorkBook (*.xls)"]));
            filter.Append("|");
            filter.Append((string)(Application.Current.Resources["Excel WorkBook (*.xlsx)"]));
            saveDialog.Filter = filter.ToString();
            saveDialog.AddExtension = true;
            // Choosing an existing file raises no overwrite warning.
            saveDialog.OverwritePrompt = false;
            saveDialog.FilterIndex = ((SaveData)DataContext).SaveFileFilterindex;

            // The dialog opens in the previous file's folder only if that folder still exists. A
            // malformed stored path makes FileInfo throw, which is ignored so the dialog still
            // opens.
            if (!String.IsNullOrEmpty(((SaveData)DataContext).SaveFileFullName))
            {
                try
                {
                    System.IO.FileInfo fileinfo = new FileInfo(((SaveData)DataContext).SaveFileFullName);
                    if (System.IO.Directory.Exists(fileinfo.DirectoryName))
                    {
                        saveDialog.InitialDirectory = fileinfo.DirectoryName;
                    }
                    fileinfo = null;
                }
                catch
                {
                    //Carry on...
                }
            }

            if (saveDialog.ShowDialog().Value)
            {
                //Save the results to this excel file
                ((SaveData)DataContext).SaveFileFullName = saveDialog.FileName;
                ((SaveData)DataContext).SaveFileFilterindex = saveDialog.FilterIndex;
            }
            // This check runs even when the dialog was cancelled, so the previously stored file
            // name is used then.
            if (((SaveData)DataContext).OKToSave)
            {
                // Callers read SaveRequired after the window closes to learn whether a save ran.
                SaveRequired = true;
                ((SaveData)DataContext).Save(Vehicle.Text, TestName.Text, TyreSize.Text, Surface.Text, Comment.Text);
            }
            else
            {
                SaveRequired = false;
            }
        }

        private void Template_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = (string)(Application.Current.Resources["Excel Filter"]);
            openDialog.Title = (string)(Application.Current.Resources["Select results template"]);
            // If the dialog is cancelled, the current template selection is kept.
            if (openDialog.ShowDialog().Value)
            {
                ((SaveData)DataContext).SelectedTemplate = new FileInfo(openDialog.FileName);
            }
        }
    }
}
