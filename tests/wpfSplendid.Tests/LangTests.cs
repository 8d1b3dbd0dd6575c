/*
 * Checks that a newly constructed cls_lang already holds the English labels for the picture modes,
 * Reset and Color temperature.
 */
using Splendid_WPF;
using Xunit;

namespace wpfSplendid.Tests
{
    public class LangTests
    {
        [Fact]
        public void Labels_fall_back_to_English_when_the_user_language_cannot_be_read()
        {
            // Created as MainWindow.my_UI_load_lang does; kernel32 is not there on this machine.
            cls_lang m_lang = new cls_lang();

            // No load or language-selection call is made before these asserts, so construction
            // alone must fill m_lan_str with these values.
            Assert.Equal("Normal", m_lang.m_lan_str.m_str_Normal);
            Assert.Equal("Theater", m_lang.m_lan_str.m_str_Theater);
            Assert.Equal("Vivid", m_lang.m_lan_str.m_str_Vivid);
            Assert.Equal("Manual", m_lang.m_lan_str.m_str_Manual);
            Assert.Equal("Reset", m_lang.m_lan_str.m_str_Reset);
            Assert.Equal("Color temperature", m_lang.m_lan_str.m_str_ColorTemperature);
        }
    }
}
