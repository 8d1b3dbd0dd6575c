/*
 * Picks the captions for the display-mode buttons from the Windows user interface language. The
 * constructor reads the language ID from kernel32 and formats it as eight lowercase hex digits. It
 * keeps the last four digits and passes them to my_get_lang_string, which fills the nested
 * cls_lan_string holder. IDs that match no branch, and any exception during setup, end with
 * English labels. The colour-temperature caption is English for every language.
 */
using System;
using System.Runtime.InteropServices;

namespace Splendid_WPF
{
    public class cls_lang
    {
        /// <summary>
        /// Created in the constructor and filled by my_get_lang_string; callers read its properties
        /// only after construction.
        /// </summary>
        public cls_lan_string m_lan_str;
        /// <summary>
        /// Returns the user's UI language ID as an int, which the constructor turns into a hex
        /// string.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetUserDefaultUILanguage();
        // en us : 0409
        public string m_lanID = "0400";

        public cls_lang()
        {
            try
            {
                m_lan_str = new cls_lan_string();
                // Example: ID 0x0404 formats as "00000404" and Substring(4, 4) gives "0404". The
                // lowercase "x8" format matters because the branches compare against lowercase
                // strings such as "0c04".
                m_lanID = GetUserDefaultUILanguage().ToString("x8");
                m_lanID = m_lanID.Substring(4, 4);
                my_get_lang_string(m_lanID);
            }
            catch (Exception)
            {
                // Any failure above falls back to the English labels of the "0400" default.
                my_get_lang_string("0400");
            }
        }

        /// <summary>
        /// Matches the four-character ID against exact strings, so case and length must agree.
        /// Every branch sets all five button labels before the shared caption line at the end runs.
        /// </summary>
        private void my_get_lang_string(string p_ID)
        {
            //Normal Theater Vivid Manual Color temperature Reset
            //中文繁體 “一般” “電影” “鮮豔” “手動” “色溫”『重設』
            //中文简体 “一般” “电影” “生动” “手动” “色温”“重设”

            // en-us 0409
            // ptb 0416
            // pt 0816
            // es-es 0c0a
            // fr-Fr 040c
            // de 0407
            // it-it 0410

            //繁體中文。 中文﹝香港特別行政區﹞:0C04'中文﹝澳門特別行政區﹞:1404
            if (p_ID == "0400" ||
                 p_ID == "0409" || p_ID == "0416" || p_ID == "0816" || p_ID == "0c09" || p_ID == "1009")
            {
                // IDs 0416 and 0816, listed above as Portuguese, get these English labels as well.
                m_lan_str.m_str_Normal = "Normal";
                m_lan_str.m_str_Theater = "Theater";
                m_lan_str.m_str_Vivid = "Vivid";
                m_lan_str.m_str_Manual = "Manual";
                m_lan_str.m_str_Reset = "Reset";
                // 中文繁體
            }
            else if (p_ID == "0404" || p_ID == "0c04" || p_ID == "1404")
            {
                // These three IDs share the traditional Chinese labels.
                m_lan_str.m_str_Normal = "一般";
                m_lan_str.m_str_Theater = "電影";
                m_lan_str.m_str_Vivid = "鮮豔";
                m_lan_str.m_str_Manual = "手動";
                m_lan_str.m_str_Reset = "重設";
                //中文简体
            }
            else if (p_ID == "0804")
            {
                m_lan_str.m_str_Normal = "一般";
                m_lan_str.m_str_Theater = "电影";
                m_lan_str.m_str_Vivid = "生动";
                m_lan_str.m_str_Manual = "手动";
                m_lan_str.m_str_Reset = "重设";
            }
            else if (p_ID == "040c")
            {
                m_lan_str.m_str_Normal = "Normal";
                m_lan_str.m_str_Theater = "Théâtre";
                m_lan_str.m_str_Vivid = "Éclatant";
                m_lan_str.m_str_Manual = "Manuel";
                m_lan_str.m_str_Reset = "Réinitialiser";
            }
            else if (p_ID == "0407")
            {
                m_lan_str.m_str_Normal = "Normal";
                m_lan_str.m_str_Theater = "Kino";
                m_lan_str.m_str_Vivid = "Lebendig";
                m_lan_str.m_str_Manual = "Manuell";
                m_lan_str.m_str_Reset = "Rücksetzen";
            }
            else if (p_ID == "0c0a")
            {
                m_lan_str.m_str_Normal = "Normal";
                m_lan_str.m_str_Theater = "Cine";
                m_lan_str.m_str_Vivid = "Intenso";
                m_lan_str.m_str_Manual = "Manual";
                m_lan_str.m_str_Reset = "Restablecer";
            }
            else if (p_ID == "0411")
            {
                m_lan_str.m_str_Normal = "通常";
                m_lan_str.m_str_Theater = "シアター";
                m_lan_str.m_str_Vivid = "ビビッド";
                m_lan_str.m_str_Manual = "手動";
                m_lan_str.m_str_Reset = "リセット";
            }
            else if (p_ID == "0410")
            {
                m_lan_str.m_str_Normal = "Normale";
                m_lan_str.m_str_Theater = "Teatro";
                m_lan_str.m_str_Vivid = "Vivace";
                m_lan_str.m_str_Manual = "Manuale";
                m_lan_str.m_str_Reset = "Reimposta";
            }
            else
            {
                // Any ID not matched above, for example "0413", gets the same English labels as
                // the first branch.
                m_lan_str.m_str_Normal = "Normal";
                m_lan_str.m_str_Theater = "Theater";
                m_lan_str.m_str_Vivid = "Vivid";
                m_lan_str.m_str_Manual = "Manual";
                m_lan_str.m_str_Reset = "Reset";
            }
            // Assigned outside every branch, so the caption is English whatever the language.
            m_lan_str.m_str_ColorTemperature = "Color temperature";
        }

        /// <summary>
        /// Plain label holder; each property stays null until my_get_lang_string assigns it.
        /// </summary>
        public class cls_lan_string
        {
            public cls_lan_string()
            {

            }
            public string m_str_Normal { get; set; }
            public string m_str_Theater { get; set; }
            public string m_str_Vivid { get; set; }
            public string m_str_Manual { get; set; }
            public string m_str_ColorTemperature { get; set; }
            public string m_str_Reset { get; set; }
        }
    }
}
