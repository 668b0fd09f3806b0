/*
 * Lets the user choose how an executable, or the program registered to open a non-executable file,
 * is launched under a chosen language, font, font size, time zone and load mode. Constructors
 * build a PeManager for the target. Window_Loaded fills the combo boxes from that manager's Config
 * and the installed fonts, cultures and time zones. The OK button writes the chosen values back
 * into Config and records the language in config.ini. Then, by window type, it runs the target or
 * saves its configuration. Culture and time-zone arrays are static, so every open instance shares
 * the lists built by the latest load.
 */
namespace NtleaGUI
{
    using System;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class Window_FileConfig : Window
    {
        /// <summary>
        /// Selects the OK action: 0 runs the target, 1 saves its configuration; any other value
        /// leaves the OK button label unset and OK does nothing after saving settings.
        /// </summary>
        private int _WinType;
        /// <summary>
        /// Sorted by Window_Loaded; combo box indexes are used directly as indexes into this array
        /// and into TimeZoneList.
        /// </summary>
        private static CultureInfo[] CultureInfoList;
        private static TimeZoneInfo[] TimeZoneList;
        private DispatcherTimer getIconTimer = new DispatcherTimer();
        private NtleaManager.PeManager _AppManager;
        private string _AppPath;
        private string _CMD;
        private IniFile configFile;
        /// <summary>
        /// Set while the text box pushes a value into the slider, so the slider's change handler
        /// does not write back into the text box.
        /// </summary>
        private bool TextBoxFontSizeIsChanged;
        /// <summary>
        /// Set while the slider writes the text box, so the text box's change handler does not
        /// write back into the slider.
        /// </summary>
        private bool SliderFontSizeIsChanged;

        public Window_FileConfig(string AppPath, int WinType)
        {
            InitializeComponent();
            configFile = new IniFile(AppDomain.CurrentDomain.BaseDirectory + @"\config.ini");
            this._AppPath = AppPath;
            if (System.IO.Path.GetExtension(AppPath).ToLower() == ".exe")
            {
                this._AppManager = new NtleaManager.PeManager(this._AppPath, string.Empty);
            }
            else
            {
                // Non-executables are launched through the shell's default open command for their
                // extension, which is split here into a program and its arguments.
                string defaultOpenCommand = NtleaManager.FileTypeInfo.GetDefaultOpenCommand(System.IO.Path.GetExtension(AppPath).ToLower());
                if (defaultOpenCommand == string.Empty)
                {
                    MessageBox.Show("Unknown File Type");
                    // Returns before the window type and labels are set, and _AppManager stays
                    // unset.
                    base.Close();
                    return;
                }
                // This command means the file runs itself, so it is handled like an executable
                // with no arguments.
                if (defaultOpenCommand == "\"%1\" %*")
                {
                    this._AppManager = new NtleaManager.PeManager(this._AppPath, string.Empty);
                }
                else
                {
                    // The program part ends at the closing quote when the command starts with a
                    // double or single quote, otherwise at the first space after the first
                    // character.
                    string markString = " ";
                    if (defaultOpenCommand.Substring(0, 1) == "\"")
                    {
                        markString = "\"";
                    }
                    else if (defaultOpenCommand.Substring(0, 1) == "'")
                    {
                        markString = "'";
                    }
                    // Example: "C:\v\view.exe" "%1" finds the closing quote, so the program is
                    // C:\v\view.exe after quotes are stripped and the arguments are "%1".
                    // Unquoted, notepad.exe %1 splits at the space after notepad.exe.
                    int startIndex = defaultOpenCommand.IndexOf(markString, 1);
                    if (startIndex < 0)
                    {
                        // No closing mark means the whole command is the program and the arguments
                        // are empty.
                        startIndex = defaultOpenCommand.Length;
                    }
                    else
                    {
                        startIndex++;
                    }
                    string filename = defaultOpenCommand.Substring(0, startIndex).Trim();
                    filename = filename.Replace("\"", "");
                    string args = defaultOpenCommand.Substring(startIndex);
                    // Arguments of one character or less are passed on unchanged, with no %1
                    // substitution.
                    if (args.Length > 1)
                    {
                        if (args.Substring(0, 1) == " ")
                        {
                            args = args.Substring(1);
                        }
                        args = args.Replace("%1", this._AppPath);
                    }
                    this._AppManager = new NtleaManager.PeManager(filename, args);
                }
            }
            this._WinType = WinType;
            this.SettingGuiLanguage();
        }

        public Window_FileConfig(string AppPath, NtleaManager.PeConfig AppInfo, int WinType)
        {
            this.InitializeComponent();
            this.configFile = new IniFile(AppDomain.CurrentDomain.BaseDirectory + @"\config.ini");
            this._AppPath = AppPath;
            // Uses the stored configuration passed in instead of creating one, and skips the
            // file-type lookup.
            this._AppManager = new NtleaManager.PeManager(this._AppPath, string.Empty, AppInfo);
            this._WinType = WinType;
            this.SettingGuiLanguage();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Converts the path to the chosen culture's ANSI code page and back; characters the
            // code page cannot hold come back as '?', so a '?' means the target path cannot be
            // expressed in that language's encoding and nothing is saved or run.
            CultureInfo info = new CultureInfo(CultureInfoList[this.LangComboBox.SelectedIndex].LCID);
            Encoding encoding = Encoding.GetEncoding(info.TextInfo.ANSICodePage);
            byte[] bytes = Encoding.Unicode.GetBytes(this._AppPath);
            byte[] ansiBytes = Encoding.Convert(Encoding.Unicode, encoding, bytes);
            string convertedPath = encoding.GetString(ansiBytes);
            if (convertedPath.IndexOf("?") > -1)
            {
                MessageBox.Show(string.Format(App.Lang_Info_FilePathLanguageError, info.DisplayName, this._AppPath, convertedPath), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (RadioButtonSysMode1.IsChecked.Value)
                {
                    // Neither radio button checked leaves the stored mode as it was.
                    this._AppManager.Config.Mode = 1;
                }
                else if (RadioButtonSysMode2.IsChecked.Value)
                {
                    this._AppManager.Config.Mode = 2;
                }
                // With no font selected, as when the default font is not installed, no font is
                // locked.
                if (LockFontName.IsChecked.Value && this.FontNameComboBox.SelectedIndex > -1)
                {
                    this._AppManager.Config.FontName = (string)this.FontNameComboBox.Items[this.FontNameComboBox.SelectedIndex];
                }
                else
                {
                    this._AppManager.Config.FontName = string.Empty;
                }
                this._AppManager.Config.LCID = CultureInfoList[this.LangComboBox.SelectedIndex].LCID;
                try
                {
                    // Text that is not a valid integer keeps the previous font size.
                    this._AppManager.Config.FontSize = Convert.ToInt32(this.TextBoxFontSize.Text);
                }
                catch
                { }
                // Stores the zone's standard offset in minutes, so UTC+09:00 gives 540; daylight
                // saving is not reflected.
                this._AppManager.Config.TimeZone = (int)TimeZoneList[this.TimeZoneComboBox.SelectedIndex].BaseUtcOffset.TotalMinutes;
                this._AppManager.Config.TimeZoneId = TimeZoneList[this.TimeZoneComboBox.SelectedIndex].Id;
                this._AppManager.Config.ChinesePathCompatibilityMode = this.ChinesePathCompatibilityModeCheckBox.IsChecked.Value;
                // Remembers the language for the application itself, separately from the
                // per-target configuration.
                this.configFile.WriteInteger("LastSetting", "Language", this._AppManager.Config.LCID);
                this.configFile.UpdateFile();
                switch (this._WinType)
                {
                    case 0:
                        this.toRunApp();
                        break;

                    case 1:
                        this.toAddApp();
                        break;
                }
            }
        }

        /// <summary>
        /// Sort order for the language list: nulls first, then the LCIDs 0x804, 0xc04, 0x1404,
        /// 0x404 and 0x411 in that order, then by shorter display name and finally by display name.
        /// Example: two cultures outside that set named with 4 and 5 characters sort the
        /// 4-character one first.
        /// </summary>
        private static int CompareCultureInfo(CultureInfo x, CultureInfo y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            if (x.LCID == y.LCID)
            {
                return 0;
            }
            if (x.LCID == 0x804)
            {
                return -1;
            }
            if (y.LCID == 0x804)
            {
                return 1;
            }
            if (x.LCID == 0xc04)
            {
                return -1;
            }
            if (y.LCID == 0xc04)
            {
                return 1;
            }
            if (x.LCID == 0x1404)
            {
                return -1;
            }
            if (y.LCID == 0x1404)
            {
                return 1;
            }
            if (x.LCID == 0x404)
            {
                return -1;
            }
            if (y.LCID == 0x404)
            {
                return 1;
            }
            if (x.LCID == 0x411)
            {
                return -1;
            }
            if (y.LCID == 0x411)
            {
                return 1;
            }
            int num = x.DisplayName.Length.CompareTo(y.DisplayName.Length);
            if (num != 0)
            {
                return num;
            }
            return x.DisplayName.CompareTo(y.DisplayName);
        }

        /// <summary>
        /// Orders time zones by standard UTC offset only; zones with equal offsets compare equal,
        /// so their relative order after Array.Sort is not fixed.
        /// </summary>
        private static int CompareTimeZoneInfo(TimeZoneInfo x, TimeZoneInfo y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            if (x.BaseUtcOffset > y.BaseUtcOffset)
            {
                return 1;
            }
            if (x.BaseUtcOffset < y.BaseUtcOffset)
            {
                return -1;
            }
            return 0;
        }

        private void getIcon(object send, EventArgs e)
        {
            // The first tick fires almost at once after loading; this long interval and the Stop
            // below make the handler run a single time.
            getIconTimer.Interval = new TimeSpan(5, 0, 0);
            if (System.IO.File.Exists(this._AppPath))
            {
                try
                {
                    // Any failure to extract or convert the icon is swallowed and the image is
                    // left empty.
                    using (Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(this._AppPath))
                    using (Bitmap bitmap = icon.ToBitmap())
                    {
                        this._icon.Source = BitmapTools.BitmapToBitmapSource(bitmap);
                    }
                }
                catch
                { }
            }
            getIconTimer.Stop();
        }

        /// <summary>
        /// Picking one of four languages moves the time zone to its usual zone; other languages
        /// leave the time zone as it is. Relies on TimeZoneList already being filled.
        /// </summary>
        private void LangComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LangComboBox.SelectedIndex > -1)
            {
                string id = string.Empty;
                switch (CultureInfoList[this.LangComboBox.SelectedIndex].LCID)
                {
                    case 0x411:
                        id = "Tokyo Standard Time";
                        break;

                    case 0x404:
                        id = "Taipei Standard Time";
                        break;

                    case 0x804:
                        id = "China Standard Time";
                        break;

                    case 0x412:
                        id = "Korea Standard Time";
                        break;
                }
                if (id != string.Empty)
                {
                    // The loop keeps going after a match, so the last zone with that Id wins.
                    for (int i = 0; i < TimeZoneList.Length; i++)
                    {
                        if (TimeZoneList[i].Id == id)
                        {
                            this.TimeZoneComboBox.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the localized labels held by App; the OK button reads Run for window type 0 and
        /// OK for type 1.
        /// </summary>
        private void SettingGuiLanguage()
        {
            this.Title = App.Lang_Win_FileConfigWinTitle;
            this.groupBoxPath.Header = App.Lang_Win_FilePath;
            this.groupBoxSysMode.Header = App.Lang_Win_SelectSystemLoadMode;
            this.RadioButtonSysMode1.Content = App.Lang_Win_SystemGenerallyMode;
            this.RadioButtonSysMode2.Content = App.Lang_Win_SystemCompulsoryMode;
            this.LockFontName.Content = App.Lang_Win_LockFontName;
            this.groupBoxFontSize.Header = App.Lang_Win_FontSize;
            this.groupBoxLang.Header = App.Lang_Win_SelectLanguage;
            this.groupBoxOther.Header = App.Lang_Win_AdvancedOptions;
            this.groupBoxTimeZone.Header = App.Lang_Win_SelectTimeZone;
            this.ChinesePathCompatibilityModeCheckBox.Content = App.Lang_Win_ChinesePathCompatibilityMode;
            if (this._WinType == 0)
            {
                this.ButtonOK.Content = App.Lang_Win_Run;
            }
            else if (this._WinType == 1)
            {
                this.ButtonOK.Content = App.Lang_Win_OK;
            }
            this.ButtonCancel.Content = App.Lang_Win_Cancel;
        }

        private void SliderFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.TextBoxFontSizeIsChanged)
            {
                this.SliderFontSizeIsChanged = true;
                try
                {
                    // Only whole numbers are shown, so a slider value of 12.7 writes "12".
                    this.TextBoxFontSize.Text = ((int)this.SliderFontSize.Value).ToString();
                }
                catch
                { }
                this.SliderFontSizeIsChanged = false;
            }
        }

        private void TextBoxFontSize_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key handled, and so blocks it, unless it is a top-row or numpad digit;
            // Backspace is then let through, while Delete, arrows and all other keys stay blocked.
            e.Handled = (((Key.NumPad0 > e.Key) || (e.Key > Key.NumPad9)) && ((Key.D0 > e.Key) || (e.Key > Key.D9)));
            if (e.Key == Key.Back)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TextBoxFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.SliderFontSizeIsChanged)
                {
                    // An empty box throws here and is ignored, as are zero and negative values, so
                    // the slider keeps its value.
                    int num = Convert.ToInt32(this.TextBoxFontSize.Text);
                    if (num > 0)
                    {
                        // Values above 400 reach the slider as 400 while the text keeps the typed
                        // number; OK saves the text, not the slider.
                        if (num > 400)
                        {
                            num = 400;
                        }
                        this.TextBoxFontSizeIsChanged = true;
                        this.SliderFontSize.Value = num;
                        this.TextBoxFontSizeIsChanged = false;
                    }
                }
            }
            catch
            { }
        }

        private void toAddApp()
        {
            this._AppManager.SaveConfig();
            base.Close();
        }

        private void toRunApp()
        {
            this._AppManager.Run();
            base.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the window to the content panel's actual height.
            Binding binding = new Binding("ActualHeight");
            binding.ElementName = "stackPanel";
            binding.Mode = BindingMode.Default;
            this.SetBinding(Window.HeightProperty, binding);
            this.getIconTimer.Tick += new EventHandler(this.getIcon);
            // TimeSpan(50L) is 50 ticks of 100 nanoseconds, so icon extraction starts right after
            // the window appears instead of delaying the load.
            this.getIconTimer.Interval = new TimeSpan(50L);
            this.getIconTimer.Start();
            this.FilePathTextBox.Text = this._AppPath;
            if (this._AppManager.Config.ChinesePathCompatibilityMode)
            {
                this.ChinesePathCompatibilityModeCheckBox.IsChecked = true;
            }
            // Mode 0 is shown as mode 1, so pressing OK then stores 1.
            if ((this._AppManager.Config.Mode == 0) || (this._AppManager.Config.Mode == 1))
            {
                this.RadioButtonSysMode1.IsChecked = true;
            }
            else if (this._AppManager.Config.Mode == 2)
            {
                this.RadioButtonSysMode2.IsChecked = true;
            }
            // Without a stored font, MS Gothic is preselected if installed; if not, nothing is
            // selected and OK locks no font.
            string fontName = "MS Gothic";
            if (this._AppManager.Config.FontName != string.Empty)
            {
                fontName = this._AppManager.Config.FontName;
            }
            InstalledFontCollection fonts = new InstalledFontCollection();
            for (int i = 0; i < fonts.Families.Length; i++)
            {
                this.FontNameComboBox.Items.Add(fonts.Families[i].Name);
                if (fonts.Families[i].Name == fontName)
                {
                    this.FontNameComboBox.SelectedIndex = i;
                }
            }
            this.TextBoxFontSize.Text = this._AppManager.Config.FontSize.ToString();
            // Without a stored zone, China Standard Time is preselected.
            string id = "China Standard Time";
            if (this._AppManager.Config.TimeZoneId != string.Empty)
            {
                id = this._AppManager.Config.TimeZoneId;
            }
            // Time zones must be listed before languages, because selecting a language below runs
            // LangComboBox_SelectionChanged, which reads TimeZoneList and sets the time-zone box.
            TimeZoneList = new TimeZoneInfo[TimeZoneInfo.GetSystemTimeZones().Count];
            TimeZoneInfo.GetSystemTimeZones().CopyTo(TimeZoneList, 0);
            Array.Sort<TimeZoneInfo>(TimeZoneList, CompareTimeZoneInfo);
            for (int j = 0; j < TimeZoneList.Length; j++)
            {
                if (TimeZoneList[j].DisplayName != "")
                {
                    this.TimeZoneComboBox.Items.Add(TimeZoneList[j].DisplayName);
                    if (TimeZoneList[j].Id == id)
                    {
                        this.TimeZoneComboBox.SelectedIndex = j;
                    }
                }
            }
            // A stored LCID of -1 or less means none is set; the language found in the target's
            // resources is used if positive, otherwise 0x411.
            int lcid = 0x411;
            if (this._AppManager.Config.LCID > -1)
            {
                lcid = this._AppManager.Config.LCID;
            }
            else
            {
                NtleaManager.PeLangInfo info = new NtleaManager.PeLangInfo();
                int resLang = info.GetResLang(this._AppPath);
                if (resLang > 0)
                {
                    lcid = resLang;
                }
            }
            // Rebuilt on every load and shared with any other open window of this type.
            CultureInfoList = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            Array.Sort<CultureInfo>(CultureInfoList, CompareCultureInfo);
            for (int k = 0; k < CultureInfoList.Length; k++)
            {
                if (CultureInfoList[k].DisplayName != "")
                {
                    this.LangComboBox.Items.Add(CultureInfoList[k].DisplayName);
                    if (CultureInfoList[k].LCID == lcid)
                    {
                        // Setting SelectedIndex here raises SelectionChanged, which moves the time
                        // zone to the language's default zone; a stored zone found above is kept.
                        int zone = this.TimeZoneComboBox.SelectedIndex;
                        this.LangComboBox.SelectedIndex = k;
                        if (this._AppManager.Config.TimeZoneId != string.Empty && zone > -1)
                        {
                            this.TimeZoneComboBox.SelectedIndex = zone;
                        }
                    }
                }
            }
        }
    }
}
