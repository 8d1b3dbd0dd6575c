/*
 * Main window of a display-mode picker that controls a separate process whose window and process
 * are both named ACMON. The constructor checks that ACMON is running and scales the layout to the
 * screen. Loaded hides the window, hooks events and checks display support. ContentRendered reads
 * the saved mode and temperature from an INI-format file in AppData, restores the controls and
 * makes the window visible. Every mode or slider change is written to that file and then posted to
 * ACMON as WM_COMMAND (0x111), with the mode in the high word. Temperature is stored as the slider
 * value plus 50, so the slider is centred on 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.IO;

using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;
using Splendid_WPF;

namespace wpfSplendid
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        #region define struct

        #region ini API
        /// <summary>
        /// Copies the value of the key, or lpDefault when the key is missing, into lpReturnString,
        /// limited to nSize characters.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName,
            string lpKeyName, string lpDefault,
            StringBuilder lpReturnString, int nSize,
            string lpFilename);



        /// <summary>
        /// Used for every save of the "Main" section keys "Mode" and "ColorTemperature".
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key,
            string val, string filePath);
        #endregion
        #endregion


        #region user32.dll
        /// <summary>
        /// Used to find the ACMON window by both its class name and its title.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// 向特定視窗傳送訊息/參數。格式：[DLL函数轉換](http://www.pinvoke.net/default.aspx/user32.postmessage)。
        /// [示例](http://bbs.csdn.net/topics/60094166)。
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        #region detect display dll api 
        /// <summary>
        /// IsSupportedDisplayMode treats a zero return from this call as an unsupported display
        /// mode.
        /// </summary>
        [DllImport(@"DetectDisplayDC.dll")]
        private static extern IntPtr DetectPrimaryHDC();
        #endregion

        #region display ratio
        /// <summary>
        /// Holds 1, 1.5 or 2, set by InitDisplayRatio.
        /// </summary>
        private double m_dDisplayRatio = 1;
        /// <summary>
        /// Layout scale factor. Example: at ratio 1 the window is 940*0.813829 ≈ 765 wide and
        /// 642*0.813829 ≈ 522 high; at ratio 2 it is about 1530 by 1045.
        /// </summary>
        private double m_dRatio
        {
            get
            {
                return m_dDisplayRatio * 0.813829;
            }

        }
        #endregion

        #region display mode format define.
        /// <summary>
        /// Shown when the window loads and whenever display settings change to an unsupported mode.
        /// </summary>
        private const string NOT_SUPPORT_MODE = "Splendid does not support current mode.";
        #endregion
        /// <summary>
        /// Set in ContentRendered to the sp_data.sys path; every read and write of the settings
        /// file uses it.
        /// </summary>
        public string m_ini_file_path = "";
        /// <summary>
        /// Mode read from the file; replaced by my_read_ini before it is used.
        /// </summary>
        public int m_old_mode = ACMON_USER.my_USER_MODE_FIXTEMPERATURE;
        /// <summary>
        /// Saved temperature already shifted to the slider's range: the stored value minus 50.
        /// </summary>
        public double m_old_temperature = 0;
        /// <summary>
        /// Current mode; drives the Tab cycle and decides whether arrow keys move the slider.
        /// </summary>
        public int m_nMode = ACMON_USER.my_USER_MODE_STANDARD;




        private DispatcherTimer m_Timer = new DispatcherTimer();
        private int m_timer_count = 0;

        /// <summary>
        /// Top margin of the manual panel when it is shown. A margin of -500 times the ratio moves
        /// the panel out of view.
        /// </summary>
        private int m_nShiftGridManualMargin = -68;
        #region constructor
        /// <summary>
        /// Close() in my_CheckACMON does not stop the constructor, so InitWindowsSize still runs
        /// afterwards.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            ContentRendered += new EventHandler(MainWindow_ContentRendered);

            my_CheckACMON();

            InitWindowsSize();
        }

        private void InitDisplayRatio()
        {
            // Element 0 is the program path, so exactly one user argument gives a length of 2.
            string[] sCommandLine = Environment.GetCommandLineArgs();
            if (sCommandLine.Length == 2)
            {
                // Only "1", "1.5" or "2" override the ratio; any other argument falls through to
                // the screen-size check.
                if (sCommandLine[1] == "1" || sCommandLine[1] == "1.5" || sCommandLine[1] == "2")
                {
                    // Invariant culture makes "1.5" parse the same way where the decimal separator
                    // is a comma.
                    m_dDisplayRatio = double.Parse(sCommandLine[1], System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
            }

            // Both width and height must reach the threshold. Example: 3840x2160 gives 2,
            // 2880x1800 gives 1.5, and 2560x1600 gives 1.
            if (SystemParameters.PrimaryScreenWidth >= 3840 && SystemParameters.PrimaryScreenHeight >= 2160)
                m_dDisplayRatio = 2;
            else if (SystemParameters.PrimaryScreenWidth >= 2880 && SystemParameters.PrimaryScreenHeight >= 1600)
                m_dDisplayRatio = 1.5;
            else
                m_dDisplayRatio = 1;
        }
        private void InitWindowsSize()
        {
            InitDisplayRatio();

            window.Width = 940 * m_dRatio;
            window.Height = 642 * m_dRatio;

            // Two rows, 394 and 248 base units, add up to the 642 base height of the window.
            RowDefinition rdMainHeight = new RowDefinition();
            rdMainHeight.Height = new GridLength(394 * m_dRatio);
            gridRoot.RowDefinitions.Add(rdMainHeight);
            RowDefinition rdManualHeight = new RowDefinition();
            rdManualHeight.Height = new GridLength(248 * m_dRatio);
            gridRoot.RowDefinitions.Add(rdManualHeight);


            gridMain.Width = 940 * m_dRatio;
            gridMain.Height = 394 * m_dRatio;
            Grid.SetRow(gridMain, 0);
            button_Close.Margin = new Thickness(873 * m_dRatio, 22 * m_dRatio, 0, 0);
            button_Minimize.Margin = new Thickness(823 * m_dRatio, 22 * m_dRatio, 0, 0);
            button_normal.Margin = new Thickness(98 * m_dRatio, 142 * m_dRatio, 0, 0);
            button_theater.Margin = new Thickness(288 * m_dRatio, 142 * m_dRatio, 0, 0);
            button_vivid.Margin = new Thickness(478 * m_dRatio, 142 * m_dRatio, 0, 0);
            button_manual.Margin = new Thickness(668 * m_dRatio, 142 * m_dRatio, 0, 0);

            // The negative top margin pulls the manual panel up by 68 base units so that it
            // overlaps the bottom of the main row.
            gridManual.Margin = new Thickness(0, m_nShiftGridManualMargin * m_dRatio, 0, 0);
            gridManual.Width = 940 * m_dRatio;
            gridManual.Height = 248 * m_dRatio;
            Grid.SetRow(gridManual, 1);

            int nSliderLabelMarginTop = 31;
            int nSliderTopMargin = -50;
            tb_ColorTemperature.Margin = new Thickness(47 * m_dRatio, nSliderLabelMarginTop * m_dRatio, 0, 0);
            tb_ColorTemperature.FontSize = 22 * m_dRatio;
            // Reset sits at 101+31 = 132 base units from the top of the manual panel.
            button_reset.Margin = new Thickness(679 * m_dRatio, (101 + nSliderLabelMarginTop) * m_dRatio, 0, 0);


            // Slider top is 102+31-50 = 83 base units, so it sits above the reset button.
            slider_temperature.Margin = new Thickness(99 * m_dRatio, (102 + nSliderLabelMarginTop + nSliderTopMargin) * m_dRatio, 0, 0);



            // Ratio 2 uses the resources ending in "2" and ratio 1.5 uses those ending in "1_5".
            // At ratio 1 the templates from the markup stay in place.
            if (m_dDisplayRatio >= 2)//4K
            {
                button_Close.Template = window.FindResource("ButtonCancel2") as ControlTemplate;
                button_Minimize.Template = window.FindResource("ButtonMinimize2") as ControlTemplate;
                slider_temperature.Style = window.FindResource("SliderStyle2") as Style;
                button_normal.Template = window.FindResource("ButtonNormal2") as ControlTemplate;
                button_theater.Template = window.FindResource("ButtonTheater2") as ControlTemplate;
                button_vivid.Template = window.FindResource("ButtonVivid2") as ControlTemplate;
                button_manual.Template = window.FindResource("ButtonManual2") as ControlTemplate;
                button_reset.Template = window.FindResource("ButtonReset2") as ControlTemplate;
            }
            else if (m_dDisplayRatio < 2 && m_dDisplayRatio >= 1.5)
            {
                button_Close.Template = window.FindResource("ButtonCancel1_5") as ControlTemplate;
                button_Minimize.Template = window.FindResource("ButtonMinimize1_5") as ControlTemplate;
                slider_temperature.Style = window.FindResource("SliderStyle1_5") as Style;
                button_normal.Template = window.FindResource("ButtonNormal1_5") as ControlTemplate;
                button_theater.Template = window.FindResource("ButtonTheater1_5") as ControlTemplate;
                button_vivid.Template = window.FindResource("ButtonVivid1_5") as ControlTemplate;
                button_manual.Template = window.FindResource("ButtonManual1_5") as ControlTemplate;
                button_reset.Template = window.FindResource("ButtonReset1_5") as ControlTemplate;
            }
        }
        #endregion

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Stays hidden until my_UI_load_old_settings has restored the saved state, so the
            // default selection never shows.
            Visibility = Visibility.Hidden;

            gridMain.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(gridMain_MouseLeftButtonDown);

            button_manual.Checked += new RoutedEventHandler(button_manual_Checked);
            button_manual.Unchecked += new RoutedEventHandler(button_manual_Unchecked);

            PreviewKeyUp += new KeyEventHandler(MainWindow_PreviewKeyUp);

            // The handler re-checks support after every display change and enables or disables the
            // controls.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            if (!IsSupportedDisplayMode())
            {
                MessageBox.Show(NOT_SUPPORT_MODE);

                this.Close();
            }
        }

        #region prevent keyboard change mode if no support
        /// <summary>
        /// Marking these keys handled during the preview phase keeps bubbling KeyUp handlers, such
        /// as the Tab mode cycle in window_KeyUp, from running while the mode is unsupported.
        /// </summary>
        private void MainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                if (!IsSupportedDisplayMode())
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// 顯示支援/不支援 splendid offline模組函式, 如果display改成dvi模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Disables every mode control and the slider, and re-enables them once the mode is
            // supported again.
            if (!IsSupportedDisplayMode())
            {
                button_normal.IsEnabled = false;
                button_theater.IsEnabled = false;
                button_vivid.IsEnabled = false;
                button_manual.IsEnabled = false;
                button_reset.IsEnabled = false;
                slider_temperature.IsEnabled = false;

                MessageBox.Show(NOT_SUPPORT_MODE);
            }
            else
            {
                if (!button_normal.IsEnabled)
                {
                    button_normal.IsEnabled = true;
                }

                if (!button_theater.IsEnabled)
                {
                    button_theater.IsEnabled = true;
                }

                if (!button_vivid.IsEnabled)
                {
                    button_vivid.IsEnabled = true;
                }

                if (!button_manual.IsEnabled)
                {
                    button_manual.IsEnabled = true;
                }

                if (!button_reset.IsEnabled)
                {
                    button_reset.IsEnabled = true;
                }

                if (!slider_temperature.IsEnabled)
                {
                    slider_temperature.IsEnabled = true;
                }
            }
        }

        private bool IsSupportedDisplayMode()
        {
            // Any non-zero handle counts as supported; the handle is not used further.
            IntPtr hdc = DetectPrimaryHDC();
            if (hdc == IntPtr.Zero)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// 隱藏manual buttom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_manual_Unchecked(object sender, RoutedEventArgs e)
        {
            HideManual();
        }
        /// <summary>
        /// 顯示manual buttom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_manual_Checked(object sender, RoutedEventArgs e)
        {
            ShowManual();
        }
        /// <summary>
        /// 滑鼠移動視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridMain_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging works only from gridMain, and DragMove requires the left button to be down.
            this.DragMove();
        }
        /// <summary>
        /// 視窗開啟functions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            string app_data_path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The settings file is in INI format despite its extension and lives in the roaming
            // AppData folder.
            m_ini_file_path = app_data_path + "\\sp_data.sys";

            // Order matters: the file must be read before the controls are restored. Setting
            // IsChecked in that step raises Checked but not Click, so restoring sends nothing to
            // ACMON and does not rewrite the file.
            my_read_ini(m_ini_file_path);
            my_UI_load_old_settings();
            my_UI_load_lang();
            Timer_disable_topmost();
            // Copied only after the restore step. A stored mode outside the four known values
            // stays in m_nMode with no button checked, and then Tab matches no branch.
            m_nMode = m_old_mode;
        }
        private void Timer_disable_topmost()
        {
            m_Timer.Tick += new EventHandler(m_Timer_Tick);
            // The timer ticks every 100 ms. Topmost is cleared on the fifth tick, when the count
            // has reached 4 (about 0.5 s), and Focus is called on every tick.
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_Timer.Start();
        }
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            if (m_timer_count > 3)
            {
                this.Topmost = false;
                m_Timer.Stop();
            }
            m_timer_count++;
            this.Focus();
        }
        private void my_UI_load_lang()
        {
            // A new cls_lang is built on each call, so the labels follow the current UI language.
            cls_lang m_lang = new cls_lang();
            button_normal.Content = m_lang.m_lan_str.m_str_Normal;
            button_theater.Content = m_lang.m_lan_str.m_str_Theater;
            button_vivid.Content = m_lang.m_lan_str.m_str_Vivid;
            button_manual.Content = m_lang.m_lan_str.m_str_Manual;
            tb_ColorTemperature.Text = m_lang.m_lan_str.m_str_ColorTemperature;
            button_reset.Content = m_lang.m_lan_str.m_str_Reset;
        }
        /// <summary>
        /// Scans every process for the exact, case-sensitive name "ACMON" and closes the window
        /// when none is found.
        /// </summary>
        private void my_CheckACMON()
        {
            // Only ACMON presence matters.
            System.Diagnostics.Process[] pro = System.Diagnostics.Process.GetProcesses();

            bool bExit = false;
            for (int i = 0; i < pro.Length; i++)
            {
                if (pro[i].ProcessName == "ACMON")
                {
                    bExit = true;
                    break;
                }
                bExit = false;
            }

            if (!bExit)
                Close();
        }
        private void my_UI_load_old_settings()
        {
            // The slider gets the stored value minus 50; for example, a stored 70 shows as 20.
            slider_temperature.Value = m_old_temperature;
            if (m_old_mode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)
            {
                // Checking manual raises Checked, which runs ShowManual and animates the panel
                // into view.
                button_manual.IsChecked = true;
            }
            else if (m_old_mode == ACMON_USER.my_USER_MODE_STANDARD)
            {
                button_normal.IsChecked = true;

            }
            else if (m_old_mode == ACMON_USER.my_USER_MODE_VIVID)
            {
                button_vivid.IsChecked = true;

            }
            else if (m_old_mode == ACMON_USER.my_USER_MODE_THEATER)
            {
                button_theater.IsChecked = true;
            }
            // IsChecked is a nullable bool, so this branch runs only for an explicit false. It
            // hides the panel at once, without animation.
            if (button_manual.IsChecked == false)
            {
                gridManual.Margin = new Thickness(0, -500 * m_dRatio, 0, 0);
            }

            Visibility = Visibility.Visible;
        }
        /// <summary>
        /// set default mode , color temperature to 50
        /// </summary>
        private void my_set_default()
        {
            // Sets the slider to 50 and also stores "50", then selects normal and sends the
            // standard mode to ACMON.
            slider_temperature.Value = 50;
            WritePrivateProfileString("Main", "ColorTemperature", "50", m_ini_file_path);
            button_normal.IsChecked = true;
            my_send_msg_ACMON(ACMON_USER.my_USER_MODE_STANDARD, false);
        }
        /// <summary>
        /// back to old setting 
        /// </summary>
        private void my_back_old_setting()
        {
            // Writes the startup mode and temperature back, adding 50 to undo the shift made in
            // my_read_ini. It then waits 100 ms before posting the old mode.
            WritePrivateProfileString("Main", "Mode", m_old_mode.ToString(), m_ini_file_path);
            WritePrivateProfileString("Main", "ColorTemperature", (m_old_temperature + 50).ToString(), m_ini_file_path);

            System.Threading.Thread.Sleep(100);
            my_send_msg_ACMON(m_old_mode, false);
        }
        private void my_read_ini(string p_path)
        {
            //mode
            System.Text.StringBuilder temp = new System.Text.StringBuilder(10);
            // The buffer holds at most 10 characters, and a missing key yields "1" (standard). A
            // value that does not parse, such as "abc", also falls back to standard.
            GetPrivateProfileString("Main", "Mode", "1", temp, 10, p_path);
            try
            {
                m_old_mode = int.Parse(temp.ToString());
            }
            catch
            {
                m_old_mode = ACMON_USER.my_USER_MODE_STANDARD;
            }
            //temperature
            temp = new System.Text.StringBuilder(10);
            GetPrivateProfileString("Main", "ColorTemperature", "50", temp, 10, p_path);
            try
            {
                // Example: a stored "70" becomes 20 and "50" becomes 0. Parsing uses the current
                // culture.
                m_old_temperature = double.Parse(temp.ToString()) - 50;
            }
            catch
            {
                // An unparsable value falls back to the centre (0), as the default "50" gives.
                m_old_temperature = 0;
            }
        }
        /// <summary>
        /// send msg to ACMON
        /// </summary>
        /// <param name="p_mode"></param>
        ///<param name="p_is_show_osd">if is true, the OSD will appear</param>
        public bool my_send_msg_ACMON(int p_mode, bool p_is_show_osd)
        {
            // Returns false when ACMON has no window. Callers have usually already written the
            // file by then.
            IntPtr hwnd = FindWindow("ACMON", "ACMON");
            if (hwnd != IntPtr.Zero)
            {
                // Low word 920, high word the mode. Example: mode 6 gives (6<<16)+920 = 394136.
                int wParam = my_MakeWParam(920, p_mode);

                System.Windows.Forms.Message myMessage;
                // lParam is 0 to show the on-screen display and 1 to suppress it; every call shown
                // here passes false.
                if (p_is_show_osd)
                {
                    myMessage = System.Windows.Forms.Message.Create(hwnd, 0x111, new System.IntPtr(wParam), new System.IntPtr(0));
                }
                else
                {
                    myMessage = System.Windows.Forms.Message.Create(hwnd, 0x111, new System.IntPtr(wParam), new System.IntPtr(1));
                }
                // PostMessage returns without waiting for ACMON; the 100 ms sleep that follows
                // blocks the UI thread.
                PostMessage(myMessage.HWnd, myMessage.Msg, myMessage.WParam, myMessage.LParam);
                
                System.Threading.Thread.Sleep(100);
                return true;
            }
            else
            {
                return false;
            }
        }

        public int my_MakeWParam(int loWord, int hiWord)
        {
            // The low word must fit in 16 bits. There is no masking, so a larger value would carry
            // into the high word.
            return (hiWord << 16) + loWord;
        }

        /// <summary>
        /// click manual , shifting slider1 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slider_temperature_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The value is cast to int before the 50 is added. Example: -12.7 becomes -12, and
            // "38" is stored.
            Slider sd = sender as Slider;
            if (sd.Name == slider_temperature.Name)
            {
                int k = (int)slider_temperature.Value + 50;
                WritePrivateProfileString("Main", "ColorTemperature", k.ToString(), m_ini_file_path);
            }

            System.Threading.Thread.Sleep(20);
            // Sends the manual mode after every release of the mouse on the slider, whichever mode
            // is selected.
            my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
        }
        /// <summary>
        /// 各種mode, txt存起來，重新開啟時讀取
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_mode_btn_Click(object sender, RoutedEventArgs e)
        {
            // Maps the clicked button to its mode, posts it to ACMON and then saves it. A sender
            // that matches none of the buttons leaves m_nMode unchanged but still rewrites it.
            RadioButton btn = sender as RadioButton;
            if (btn.Name == button_normal.Name)
            {
                my_send_msg_ACMON(ACMON_USER.my_USER_MODE_STANDARD, false);
                m_nMode = ACMON_USER.my_USER_MODE_STANDARD;
            }
            else if (btn.Name == button_vivid.Name)
            {
                my_send_msg_ACMON(ACMON_USER.my_USER_MODE_VIVID, false);
                m_nMode = ACMON_USER.my_USER_MODE_VIVID;
            }
            else if (btn.Name == button_theater.Name)
            {
                my_send_msg_ACMON(ACMON_USER.my_USER_MODE_THEATER, false);
                m_nMode = ACMON_USER.my_USER_MODE_THEATER;
            }
            else if (btn.Name == button_manual.Name)
            {
                my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
                m_nMode = ACMON_USER.my_USER_MODE_FIXTEMPERATURE;
            }
            WritePrivateProfileString("Main", "Mode", m_nMode.ToString(), m_ini_file_path);
        }
        /// <summary>
        /// 隱藏Manual buttom
        /// </summary>
        private void HideManual()
        {
            // The animation holds its end value, so later direct assignments to the panel's Margin
            // do not show while the animation holds it.
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.Duration = TimeSpan.FromSeconds(.2);
            animation.From = new Thickness(0, m_nShiftGridManualMargin * m_dRatio, 0, 0);
            animation.To = new Thickness(0, -500 * m_dRatio, 0, 0);
            gridManual.BeginAnimation(Grid.MarginProperty, animation);
        }
        /// <summary>
        ///  顯示Manual buttom
        /// </summary>
        private void ShowManual()
        {
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.Duration = TimeSpan.FromSeconds(.2);
            // Mirrors HideManual: the panel slides from the hidden margin back to the shown margin
            // in 0.2 s.
            animation.From = new Thickness(0, -500 * m_dRatio, 0, 0);
            animation.To = new Thickness(0, m_nShiftGridManualMargin * m_dRatio, 0, 0);

            gridManual.BeginAnimation(Grid.MarginProperty, animation);
        }
        /// <summary>
        /// 視窗按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // Shared handler for the window's own buttons; the sender is compared by reference.
            if (bt == button_Close)
            {
                Close();
            }
            else if (bt == button_Minimize)
            {
                WindowState = WindowState.Minimized;
            }
        }
        private void button_reset_Click(object sender, RoutedEventArgs e)
        {
            // Centres the slider, which stores "50", and then posts the manual mode.
            slider_temperature.Value = 0;
            int k = (int)slider_temperature.Value + 50;
            WritePrivateProfileString("Main", "ColorTemperature", k.ToString(), m_ini_file_path);
            System.Threading.Thread.Sleep(20);
            my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
        }

        /// <summary>
        /// 鍵盤控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab cycles manual, normal, theater, vivid and back to manual. Setting IsChecked here
            // does not raise Click, so this handler posts the mode itself and saves it.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                if (m_nMode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)//manual => normal 1
                {
                    this.button_normal.IsChecked = true;
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_STANDARD, false);
                    m_nMode = ACMON_USER.my_USER_MODE_STANDARD;

                }

                else if (m_nMode == ACMON_USER.my_USER_MODE_STANDARD)//normal 1 => theater 4
                {
                    this.button_theater.IsChecked = true;
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_THEATER, false);
                    m_nMode = ACMON_USER.my_USER_MODE_THEATER;
                }
                else if (m_nMode == ACMON_USER.my_USER_MODE_THEATER)//theater 4 => vivid 3
                {
                    this.button_vivid.IsChecked = true;
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_VIVID, false);
                    m_nMode = ACMON_USER.my_USER_MODE_VIVID;
                }
                else if (m_nMode == ACMON_USER.my_USER_MODE_VIVID)//vivid 3=> manual 6
                {
                    this.button_manual.IsChecked = true;
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
                    m_nMode = ACMON_USER.my_USER_MODE_FIXTEMPERATURE;
                }
                WritePrivateProfileString("Main", "Mode", m_nMode.ToString(), m_ini_file_path);
            }

            // The slider value has already moved in window_KeyDown. Key release only saves the
            // value and posts the manual mode, and only when manual is the current mode.
            if (e.Key == Key.Up || e.Key == Key.Right)
            {
                if (m_nMode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)
                {
                    int k = (int)slider_temperature.Value + 50;
                    WritePrivateProfileString("Main", "ColorTemperature", k.ToString(), m_ini_file_path);
                    System.Threading.Thread.Sleep(20);
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
                }
            }

            if (e.Key == Key.Down || e.Key == Key.Left)
            {
                if (m_nMode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)
                {
                    int k = (int)slider_temperature.Value + 50;
                    WritePrivateProfileString("Main", "ColorTemperature", k.ToString(), m_ini_file_path);
                    System.Threading.Thread.Sleep(20);
                    my_send_msg_ACMON(ACMON_USER.my_USER_MODE_FIXTEMPERATURE, false);
                }
            }
        }
        /// <summary>
        /// Marks Tab handled so that focus does not move. In manual mode each arrow key-down,
        /// including auto-repeat, moves the slider by 1; the value is saved in window_KeyUp.
        /// </summary>
        private void window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Up || e.Key == Key.Right)
            {
                if (m_nMode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)
                    slider_temperature.Value += 1;
            }
            if (e.Key == Key.Down || e.Key == Key.Left)
            {
                if (m_nMode == ACMON_USER.my_USER_MODE_FIXTEMPERATURE)
                    slider_temperature.Value -= 1;

            }
        }

    }
}
