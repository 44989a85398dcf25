/*
 * Tests the hex text box on its own: switching to hex mode, how typed or inserted digits are
 * regrouped, the start and between separators, and the bytes GetData returns in each mode.
 */
using System;
using Xunit;

namespace TCPUDP.Tests
{
    public class BTextBoxTests
    {
        [Fact]
        public void SwitchingHexOnRefusesTextThatIsNotHexAndKeepsHexText()
        {
            BTextBox box = new BTextBox();
            box.Text = "hello";
            // Text that is not hex makes the switch throw and leaves the box in text mode, where
            // GetData gives the ASCII bytes and an empty box gives null.
            Assert.Throws<Exception>(() => box.IsHex = true);
            Assert.False(box.IsHex);
            Assert.Equal(new byte[] { 0x68, 0x65, 0x6C, 0x6C, 0x6F }, box.GetData());
            box.Text = "";
            Assert.Null(box.GetData());
            box.Text = "0x41,0x42";
            box.IsHex = true;
            Assert.Equal("0x41,0x42", box.Text);
            Assert.Equal(new byte[] { 0x41, 0x42 }, box.GetData());
        }

        [Fact]
        public void HexDigitsAreGroupedWithTheSeparators()
        {
            BTextBox box = new BTextBox();
            box.Text = "0A";
            box.IsHex = true;
            Assert.Equal("0x0A", box.Text);
            box.AppendText("424");
            // Digits are grouped in pairs, each prefixed with "0x" and joined by commas. A lone
            // last digit "4" stays one digit and reads as 0x04, and the non-hex "z" is dropped.
            Assert.Equal("0x0A,0x42,0x4", box.Text);
            Assert.Equal(new byte[] { 0x0A, 0x42, 0x04 }, box.GetData());
            box.AppendText("z");
            Assert.Equal("0x0A,0x42,0x4", box.Text);
            box.SelectionStart = 3;
            // Inserting at 3, between "0" and "A", regroups all the digits 0,5,A,4,2,4 and leaves
            // the caret after the 5, so the next insert lands there too.
            box.SelectedText = "5";
            Assert.Equal("0x05,0xA4,0x24", box.Text);
            Assert.Equal(4, box.SelectionStart);
            box.SelectedText = "6";
            Assert.Equal("0x05,0x6A,0x42,0x4", box.Text);
        }

        [Fact]
        public void SeparatorsChangeTheTextAndAreCheckedInHexMode()
        {
            BTextBox box = new BTextBox();
            box.SeparatorE = ";";
            box.SeparatorS = "$";
            box.Text = "41";
            box.IsHex = true;
            box.AppendText("42");
            // SeparatorS goes before each group and SeparatorE between groups. Changing SeparatorE
            // later rewrites the text but not the bytes.
            Assert.Equal("$41;$42", box.Text);
            Assert.Equal(new byte[] { 0x41, 0x42 }, box.GetData());
            Assert.Throws<Exception>(() => box.SeparatorS = "ab");
            Assert.Throws<Exception>(() => box.SeparatorS = ";;");
            Assert.Throws<Exception>(() => box.SeparatorE = "");
            box.SeparatorE = ",";
            Assert.Equal("$41,$42", box.Text);
            Assert.Equal(new byte[] { 0x41, 0x42 }, box.GetData());
        }
    }
}
