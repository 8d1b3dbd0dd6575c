/*
 * Exposes a COM dispatch interface that recolours the current user's desktop wallpaper and repeats
 * the work when the wallpaper file changes. Strat_Filewatcher watches the transcoded wallpaper
 * under APPDATA\Microsoft\Windows\Themes, and each change restarts a 5-second timer. When the
 * timer fires, ChangeWallPaper copies the file to TEMP, decodes it, runs gamut mapping through
 * ChangePhotoColor and encodes the result back over the wallpaper file. Saved images carry the
 * application name "ColorU" in their metadata, and ReadPhoto skips any image with that tag, so the
 * write-back does not start another run. Without a profile from SetProfileFilePath, the image is
 * saved back unmapped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Security;
using System.Timers;
using Microsoft.Win32;
using Demo_PictureCalibration;

namespace WallpaperModule
{
    /// <summary>
    /// Each member returns a byte status, which the implementation always sets to 0x00 whatever
    /// happens.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B7997FAD-099D-4C91-BD6E-7AD8AEF8D4FD")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface WallPaperAPI
    {
        [System.Runtime.InteropServices.DispId(1)]
        byte Strat_Filewatcher();
        [System.Runtime.InteropServices.DispId(2)]
        byte Stop_Filewatcher();
        [System.Runtime.InteropServices.DispId(3)]
        byte GamutMappingforwallpaper(Int32 p_MappingType);
        [System.Runtime.InteropServices.DispId(4)]
        byte SetProfileFilePath(String p_ProfFile);
    }

    /// <summary>
    /// No class interface is generated, so COM clients reach this object only through WallPaperAPI.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0859CF8A-8B04-429D-BFEA-6F885329642F")]
    public class SetWallPaper : WallPaperAPI
    {

        /// <summary>
        /// Its path, filter and notify filter are set by Get_CurrentUserWallpaperPath, which both
        /// public entry points call first.
        /// </summary>
        private System.IO.FileSystemWatcher m_watcher = new System.IO.FileSystemWatcher();
        /// <summary>
        /// Passed as the first argument of DoGamutMapping. On win8 it is refilled each run from the
        /// registry; otherwise it stays empty.
        /// </summary>
        private StringBuilder m_PhotoFilePath = new StringBuilder();
        /// <summary>
        /// Set only by SetProfileFilePath and empty until then, in which case every gamut mapping
        /// returns null.
        /// </summary>
        private StringBuilder m_IcmFilePath = new StringBuilder();
        /// <summary>
        /// Wallpaper file that is both read and overwritten. It stays null if neither transcoded
        /// file exists; CopyDone then fails on every try and ReadPhoto finds no temp copy.
        /// </summary>
        private string m_UserWallpaperPath = null;
        private string m_TempPhotoPath = null;
        private System.Timers.Timer m_Timer = new System.Timers.Timer();
        /// <summary>
        /// True while ChangeWallPaper runs, so OnChanged ignores the events caused by
        /// SaveWallpaper's own write.
        /// </summary>
        private bool m_EditWallPaperStart = false;
        /// <summary>
        /// Last decoded image. SaveWallpaper falls back to it when the filtered bitmap is null.
        /// </summary>
        private BitmapImage m_bmp = new BitmapImage();
        private WriteableBitmap m_WritablePicture = null;
        private Int32 m_height;
        private Int32 m_width;
        private Int32 m_stride;
        /// <summary>
        /// Filled by reference in GetPicturePixel; the converters in ChangePhotoColor read it as 4
        /// bytes per pixel.
        /// </summary>
        private byte[] m_pixel;
        /// <summary>
        /// Must match the literal that ReadPhoto compares against, or saved images would be
        /// processed again.
        /// </summary>
        private string m_ApplicationName = "ColorU";
        private ChangePhotoColor m_ChangePhotoColor = new ChangePhotoColor();
        /// <summary>
        /// Chosen by which transcoded file name exists, not by the running OS. Only win8 changes
        /// the flow, by reading the registry.
        /// </summary>
        private enum WindowsVersion
        {
            win7 = 0x00,
            win8 = 0x01,
            others = 0x02,
        };
        private int m_switchTime = 8;
        private WindowsVersion m_WindowsVersion = WindowsVersion.others;


        public byte Strat_Filewatcher()
        {
            byte l_result = 0x00;

            // Must run before EnableRaisingEvents, because it sets the watcher's Path and Filter.
            Get_CurrentUserWallpaperPath();
            // The new 5-second timer is left stopped; OnChanged starts it.
            m_Timer = new System.Timers.Timer(5000);
            m_Timer.Enabled = true;
            // Elapsed is raised on a thread-pool thread, so watched runs happen off the caller's
            // thread.
            m_Timer.Elapsed += new ElapsedEventHandler(m_Timer_Elapsed);
            m_Timer.Stop();
            m_watcher.Changed += new FileSystemEventHandler(OnChanged);
            m_watcher.EnableRaisingEvents = true;
            return l_result;
        }

        public byte Stop_Filewatcher()
        {
            byte l_result = 0x00;
            // Detaches the handler, stops the watcher and drops a pending timer tick; a run already
            // under way finishes.
            m_watcher.Changed -= new FileSystemEventHandler(OnChanged);
            m_watcher.EnableRaisingEvents = false;
            m_Timer.Stop();
            return l_result;
        }

        /// <summary>
        /// Runs one pass synchronously on the caller's thread. Type 0 maps the gamut, type 1
        /// applies the TN colour enhancement, and any other value reads the photo without changing
        /// the wallpaper.
        /// </summary>
        public byte GamutMappingforwallpaper(Int32 p_MappingType)
        {
            byte l_result = 0x00;
            System.Diagnostics.Debug.Write("GamutMappingforwallpaper in");
            // Refreshes the wallpaper path first, so this entry works without Strat_Filewatcher.
            Get_CurrentUserWallpaperPath();
            ChangeWallPaper(p_MappingType);
            return l_result;
        }

        public byte SetProfileFilePath(string p_ProfFile)
        {
            byte l_result = 0x00;
            // Clearing before Append replaces the previous path instead of adding to it; the next
            // mapping run reads it.
            m_IcmFilePath.Clear();
            m_IcmFilePath.Append(p_ProfFile);
            return l_result;
        }

        #region Individual method

        private void Get_CurrentUserWallpaperPath()
        {
            System.Diagnostics.Debug.WriteLine("Get_CurrentUserWallpaperPath in");
            string l_path;
            l_path = System.Environment.GetEnvironmentVariable("APPDATA");
            System.Diagnostics.Debug.WriteLine(l_path);
            if (l_path != string.Empty)
            {
                l_path += "\\Microsoft\\Windows\\Themes";
                m_watcher.Path = l_path;
                System.Diagnostics.Debug.WriteLine("Set File watcher done, path : " + l_path);
                // Only last-write changes are reported, which includes the wallpaper being
                // rewritten.
                m_watcher.NotifyFilter = NotifyFilters.LastWrite;
                System.Diagnostics.Debug.WriteLine("Set File watcher Notify done : " + m_watcher.NotifyFilter.ToString());
                // The extension-less name is tried only when TranscodedWallpaper.jpg is absent; if
                // neither exists, the path, filter and version stay as they were.
                if (File.Exists(l_path + "\\TranscodedWallpaper.jpg"))
                {
                    m_UserWallpaperPath = l_path + "\\TranscodedWallpaper.jpg";
                    m_watcher.Filter = "*.jpg";
                    m_WindowsVersion = WindowsVersion.win7;
                    System.Diagnostics.Debug.Write("WindowsVersion.win7");
                }
                else if (File.Exists(l_path + "\\TranscodedWallpaper"))
                {
                    m_UserWallpaperPath = l_path + "\\TranscodedWallpaper";
                    m_watcher.Filter = "TranscodedWallpaper";
                    m_WindowsVersion = WindowsVersion.win8;
                    System.Diagnostics.Debug.Write("WindowsVersion.win8");
                }
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if(m_EditWallPaperStart == false)
            {
                // Stop then Start restarts the countdown. For example, changes at 0 s, 1 s and 3 s
                // give a single run at 8 s.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Steps run in a fixed order: registry path, temp copy, decode and tag check, filter,
        /// save, then temp cleanup. The flag is cleared on both the success path and the exception
        /// path.
        /// </summary>
        private void ChangeWallPaper(Int32 p_MappingType = 0)
        {
            System.Diagnostics.Debug.WriteLine("File has been Change! ChangeWallPaper");
            try
            {
                
                string SourceJpg = null;
                m_EditWallPaperStart = true;

                //Read WinReg

                //WinPath
                if(m_WindowsVersion == WindowsVersion.win8)
                {
                    // Reads the Wallpaper value under HKCU\Control Panel\Desktop in the 32-bit
                    // view; a missing value becomes an empty string.
                    RegistryKey pathkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey("Control Panel");
                    RegistryKey l_controlPanelKey = pathkey;
                    pathkey = pathkey.OpenSubKey("Desktop");
                    l_controlPanelKey.Close();
                    SourceJpg = (String)pathkey.GetValue("Wallpaper") ?? string.Empty;
                    pathkey.Close();
                    System.Diagnostics.Debug.WriteLine("Get Win8 Picture location success!");
                }




                //Copy Photo to TMP path
                Guid g = Guid.NewGuid();
                // A new GUID name each run keeps this copy apart from earlier temp files.
                m_TempPhotoPath = System.Environment.GetEnvironmentVariable("TEMP") + "\\" + g.ToString() + ".jpg";
                // If the copy fails, ReadPhoto cannot open the temp file and returns false, so
                // nothing is saved.
                CopyDone(m_UserWallpaperPath, m_TempPhotoPath);

                //Read Photo
                if (ReadPhoto())
                {
                    m_PhotoFilePath.Clear();
                    // On win7 and others SourceJpg is still null, so Append adds nothing and the
                    // empty path makes GamutMapping return null.
                    m_PhotoFilePath.Append(SourceJpg);
                    System.Diagnostics.Debug.WriteLine(m_PhotoFilePath.ToString());
                    //GamutMapping
                    if (p_MappingType == 0)
                    {
                        // The output goes into the bitmap that GetPicturePixel built from m_bmp,
                        // which GamutMapping returns; the m_WritablePicture argument does not
                        // receive it.
                        m_WritablePicture = m_ChangePhotoColor.GamutMapping(m_WritablePicture, m_pixel, m_height, m_stride, m_width, m_PhotoFilePath, m_IcmFilePath);
                        System.Diagnostics.Debug.WriteLine("GamutMapping out");
                        // Saving runs even when mapping returned null; SaveWallpaper then
                        // re-encodes m_bmp, so the wallpaper gains the ColorU tag either way.
                        SaveWallpaper();
                        
                        if (m_WritablePicture != null)
                            System.Diagnostics.Debug.WriteLine("ChangeWallPaper info : GamutMapping success!x86");
                        else
                            System.Diagnostics.Debug.WriteLine("ChangeWallPaper info : GamutMapping Fail !x86");

                        if (File.Exists(m_TempPhotoPath))
                            File.Delete(m_TempPhotoPath);
                    }
                    //Color Enhancement
                    else if (p_MappingType == 1)
                    {
                        m_WritablePicture = m_ChangePhotoColor.ColorEnhancement(m_WritablePicture, m_pixel, m_height, m_stride, m_width, 1);
                        SaveWallpaper();
                        System.Diagnostics.Debug.WriteLine("ChangeWallPaper info VivimodeTN success!");

                        if (File.Exists(m_TempPhotoPath))
                            File.Delete(m_TempPhotoPath);
                    }

                }
                m_EditWallPaperStart = false;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("ChangeWallPaper ERROR" + e.Message);
                if (File.Exists(m_TempPhotoPath))
                    File.Delete(m_TempPhotoPath);
                m_EditWallPaperStart = false;
            }
        }

        /// <summary>
        /// Returns true only when the copy decodes and its metadata does not name ColorU. On true,
        /// m_bmp, the pixel array and the size fields are refreshed.
        /// </summary>
        private bool ReadPhoto()
        {
            Stream fileStream = null;
            try
            {

                System.Diagnostics.Debug.WriteLine("Read Photo in");

                //TO confirm photo is colorU or not;
                fileStream = File.Open(m_TempPhotoPath, FileMode.Open);
                // DelayCreation with no cache is enough to read the metadata tag without decoding
                // pixels first.
                BitmapFrame bitmapFrame = BitmapFrame.Create(fileStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                BitmapMetadata bitmapMetadata = bitmapFrame.Metadata as BitmapMetadata;
                if (bitmapMetadata.ApplicationName != null)
                {
                    // A tagged image was written by SaveWallpaper, so the temp copy is deleted and
                    // no work is done.
                    if (bitmapMetadata.ApplicationName == "ColorU")
                    {
                        fileStream.Close();
                        System.Diagnostics.Debug.WriteLine("ReadFile info bitmapMetadata.ApplicationName == ColorU");
                        if (File.Exists(m_TempPhotoPath))
                            File.Delete(m_TempPhotoPath);
                        return false;
                    }
                }

                System.Diagnostics.Debug.WriteLine("ReadFile info bitmapMetadata.ApplicationName != ColorU");
                //Get PhotoFile and draw out writablebitmap for calibarion
                fileStream.Close();
                // The first read used the old stream, so a new stream from the start feeds the
                // full decode.
                fileStream = File.Open(m_TempPhotoPath, FileMode.Open);
                m_bmp = new BitmapImage();
                m_bmp.BeginInit();
                // OnLoad decodes everything during EndInit, so the stream can be closed straight
                // after and the temp file deleted later.
                m_bmp.CacheOption = BitmapCacheOption.OnLoad;
                m_bmp.StreamSource = fileStream;
                m_bmp.EndInit();
                m_ChangePhotoColor.GetPicturePixel(m_bmp, ref m_height, ref m_stride, ref m_width, ref m_pixel);
                fileStream.Close();
                
                System.Diagnostics.Debug.WriteLine("ReadPhoto end!");
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("ReadPhoto ERROR" + e.Message);
                if (fileStream != null)
                    fileStream.Close();
                return false;
            }



        }

        /// <summary>
        /// Makes up to five tries, pausing 500 ms after each failure, about 2.5 s at most. Setting
        /// i to 5 ends the loop after the first success.
        /// </summary>
        private bool CopyDone(string p_SourceFile, string p_DestinationFile)
        {
            bool Done = false;
            int i = 0;
            while (i < 5)
            {

                try
                {
                    if (File.Exists(p_DestinationFile))
                        File.Delete(p_DestinationFile);
                    File.Copy(p_SourceFile, p_DestinationFile, true);
                    i = 5;
                    Done = true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.Write("CopyDone :" + e.Message);
                    System.Threading.Thread.Sleep(500);
                    i++;
                }
            }
            return Done;
        }

        /// <summary>
        /// Encodes one JPEG frame tagged with m_ApplicationName straight over the wallpaper file.
        /// The write raises a watcher event, which m_EditWallPaperStart and the tag check in
        /// ReadPhoto absorb.
        /// </summary>
        private void SaveWallpaper()
        {
            FileStream outStream = null;
            try
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                outStream = new FileStream(m_UserWallpaperPath, FileMode.Create);
                BitmapMetadata metadata = new BitmapMetadata("jpg");
                metadata.ApplicationName = m_ApplicationName;

                if (m_WritablePicture == null)
                    encoder.Frames.Add(BitmapFrame.Create(m_bmp, null, metadata, null));
                else
                    encoder.Frames.Add(BitmapFrame.Create(m_WritablePicture, null, metadata, null));
                encoder.Save(outStream);
                // If Save throws, the catch closes outStream; FileMode.Create has already truncated
                // the wallpaper file.
                outStream.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("Save Wallpaper ERROR" + e.Message);
                if (outStream != null)
                    outStream.Close();
            }
        }

        private void m_Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {

            // Stopping first makes each countdown fire only once; watched runs always use mapping
            // type 0.
            m_Timer.Stop();
            ChangeWallPaper(0);
            // Removes a temp copy a run left behind, for example when ReadPhoto failed after the
            // copy.
            if (File.Exists(m_TempPhotoPath))
                File.Delete(m_TempPhotoPath);
        }
        #endregion
    }
}
