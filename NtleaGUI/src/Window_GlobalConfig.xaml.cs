namespace NtleaGUI
{
    using System.Windows;

    public partial class Window_GlobalConfig : Window
    {
        public Window_GlobalConfig()
        {
            InitializeComponent();
            this.Title = App.Lang_Win_GlobalConfigWinTitle;
            this.InfoNoFileTextBlock.Text = App.Lang_Win_InfoNoFile;
        }

        /// <summary>
        /// Each dropped file gets the settings window that -config opens.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    // As with -run, a window that closed itself in its constructor (an unknown
                    // file type) cannot be shown.
                    Window_FileConfig win = new Window_FileConfig(file, 1);
                    try
                    {
                        win.Show();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
