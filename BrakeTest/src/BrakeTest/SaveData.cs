using System.IO;

namespace BrakeTest
{
    /// <summary>
    /// What is written with the results, and where: the file, its type (1 .xls, 2 .xlsx) and the
    /// template a new file starts from.
    /// </summary>
    public class SaveData
    {
        public string Vehicle { get; private set; }
        public string TestName { get; private set; }
        public string TyreSize { get; private set; }
        public string Surface { get; private set; }
        public string Comment { get; private set; }

        public string SaveFileFullName { get; set; }
        public int SaveFileFilterindex { get; set; } = 2;
        public FileInfo SelectedTemplate { get; set; }

        public bool OKToSave
        {
            get { return !string.IsNullOrEmpty(SaveFileFullName); }
        }

        public void Save(string vehicle, string testName, string tyreSize, string surface, string comment)
        {
            Vehicle = vehicle;
            TestName = testName;
            TyreSize = tyreSize;
            Surface = surface;
            Comment = comment;
        }
    }
}
