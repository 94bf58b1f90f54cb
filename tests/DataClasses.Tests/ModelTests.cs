/*
 * Checks the model mapping: a label's displayed Value goes through AnswerDictionary while GetValue
 * keeps the raw value, an unmapped value shows as it is, and SetValue raises PropertyChanged. A
 * toggle reads "01" as on and stores "00" for off.
 */
using System.Collections.Generic;
using VALDAFEN.Primitives.model;
using Xunit;

namespace DataClasses.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Label_ShowsTheTextOfItsValue()
        {
            var label = new ULabelModel { AnswerDictionary = new Dictionary<string, string> { ["0"] = "Mains" } };
            bool changed = false;
            label.PropertyChanged += delegate { changed = true; };

            label.SetValue("0");
            Assert.True(changed);
            Assert.Equal("Mains", label.Value);
            Assert.Equal("0", label.GetValue());

            label.SetValue("7");
            Assert.Equal("7", label.Value);
        }

        [Fact]
        public void ToggleSwitch_IsOnFor01()
        {
            var toggle = new UToggleSwitchModel();
            toggle.SetValue("01");
            Assert.True(toggle.IsOn);

            toggle.IsOn = false;
            Assert.Equal("00", toggle.GetValue());
        }
    }
}
