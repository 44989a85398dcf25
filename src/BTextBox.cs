/*
 * A TextBox that, when IsHex is on, keeps its text as bytes of two hex digits, each written as
 * separatorS + digits with separatorE between bytes, e.g. "0xAB,0xCD" with the defaults. OnKeyDown
 * judges from the caret position whether a key may edit the text and stores the verdict in
 * isHexCharactor, which OnKeyPress then uses to keep or drop the character. Each text change runs
 * resetText, which strips the separators, rebuilds the formatted string, moves the caret to the
 * matching spot and records the result in lastText; text it cannot read is rolled back to
 * lastText. GetData turns the content into bytes, parsed from hex or encoded as plain text.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace TCPUDP {
    /// <summary>
    /// 提供16进制（可选）、分隔符可任意、设置默认文本、格式化等操作的文本框
    /// </summary>
    public class BTextBox : TextBox {
        #region 条件

        /// <summary>
        /// 2个16进制字符
        /// </summary>
        private const int CHARTEXTLEN = 2;

        /// <summary>
        /// 判断当前输入的字符是否是16进制字符
        /// </summary>
        private bool isHexCharactor = false;

        /// <summary>
        /// 记录文本框原有的文本
        /// </summary>
        private string lastText;

        #endregion

        #region 属性

        /// <summary>
        /// 设置或获取文本框是否处于16进制显示模式
        /// </summary>
        [DefaultValue(false)]
        public bool IsHex {
            get { return isHex; }
            set {
                if (isHex != value) {
                    // checkHex tests only when turning hex on: the text must split on
                    // separatorE+separatorS into pieces of exactly two hex digits, with separatorS
                    // removed from the first piece. So "0A" or "0x0A,0x1B" pass, while "0A1B" or
                    // "ABC" make the setter throw.
                    if (this.checkHex(value)) {
                        if (value) {
                            // Text that checkHex accepts may hold the separators already: they
                            // are dropped first, as checkHex drops them, so that resetText reads
                            // bare digits.
                            this.Text = this.Text.Replace(separatorE + separatorS, "").Replace(separatorS, "");
                        }
                        // Setting Text above runs OnTextChanged while isHex is still false, so
                        // resetText leaves the bare digits alone until this flag flips.
                        isHex = value;
                    }
                    else {
                        throw new Exception("Illegal charactor(s)!");
                    }
                    if (isHex) {
                        //16进制时切换成英文输入状态
                        this.ImeMode = System.Windows.Forms.ImeMode.Off;
                        // Passing false makes resetText read the whole text as bare digits, so
                        // "0A" and "0x0A" become "0x0A" with the default separators.
                        this.resetText(false);
                    }
                    else {
                        //转换为非16进制时切换成中文输入状态
                        this.ImeMode = System.Windows.Forms.ImeMode.On;
                    }
                }
            }
        }

        private bool isHex = false;
        /// <summary>
        /// 设置或获取16进制前部的分隔符，默认为'0x'
        /// </summary>
        [DefaultValue("0x")]
        public string SeparatorS {
            get { return separatorS; }
            set {
                // Out of hex mode any non-empty separator is accepted; in hex mode checkSeparator
                // also tests it against the other separator and its own characters.
                if (this.checkSeparator(value, separatorE)) {
                    if (isHex) {
                        // lastText is set first, so resetText leaves the new text as it is.
                        this.Text = this.lastText = this.Text.Replace(separatorS, value);
                    }
                    separatorS = value;
                    return;
                }
                throw new Exception("Illegal charactor(s)!");
            }
        }

        private string separatorS = "0x";

        /// <summary>
        /// 设置或获取16进制后部的分隔符，默认为逗号，使用分号作分隔符时需要设置此属性
        /// </summary>
        [DefaultValue(",")]
        public string SeparatorE {
            get { return separatorE; }
            set {
                // Same checks as SeparatorS, made against separatorS.
                if (this.checkSeparator(value, separatorS)) {
                    if (isHex) {
                        // lastText is set first, so resetText leaves the new text as it is.
                        this.Text = this.lastText = this.Text.Replace(separatorE, value);
                    }
                    separatorE = value;
                    return;
                }
                throw new Exception("Illegal charactor(s)!");
            }
        }

        private string separatorE = ",";

        #endregion

        #region 方法

        /// <summary>
        /// 检查该字符是否是16进制字符
        /// </summary>
        /// <param name="c">待检查的字符</param>
        /// <returns></returns>
        private bool isHexChar(char c) {
            if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查参数中的分隔符是否可用
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        private bool checkSeparator(string separator, string anotherSep) {
            // An empty separator is refused in either mode.
            if (separator.Length == 0) {
                return false;
            }
            // In hex mode neither separator may contain the other, and the new one needs at least
            // one non-hex character: with the prefix "0x", the end separators "x" and "0x0" are
            // both refused, and "AB" fails for being all hex digits.
            if (isHex) {
                //检测新的分隔符与另一个分隔符是否一样
                if (separator.IndexOf(anotherSep) != -1
                    || anotherSep.IndexOf(separator) != -1) {
                    return false;
                }
                //新的分隔符至少要包含一个非16进制字符
                foreach (char c in separator) {
                    if (!this.isHexChar(c)) {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查16进制参数是否根本16进制的格式显示
        /// </summary>
        /// <param name="isHex"></param>
        /// <returns></returns>
        private bool checkHex(bool isHex) {
            if (isHex) {
                string[] list = this.Text.Split(new string[] { separatorE + separatorS }
                    , StringSplitOptions.RemoveEmptyEntries);//分割文本
                // Only the joined pair separatorE+separatorS is split on, so the first piece still
                // starts with separatorS.
                if (list.Length > 0) {
                    list[0] = list[0].Replace(separatorS, "");
                }
                foreach (string hex in list) {
                    if (hex.Length > 0) {
                        // Each piece must be exactly two characters; TryParse then rejects any
                        // that are not hex digits.
                        if (hex.Length != CHARTEXTLEN)
                            return false;
                        try {
                            byte value;
                            if (!byte.TryParse(hex, NumberStyles.HexNumber, null, out value)) {
                                return false;
                            }
                        }
                        catch {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 当16进制显示属性IsHex为true时，控制键盘按下动作，仅接收16进制的键、退格键、删除键
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e) {
            // Only digit keys, A–F, Backspace and Delete can set isHexCharactor true; any other
            // key sets it false, so OnKeyPress drops its character.
            if (isHex) {
                if ((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                    (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9) ||
                    (e.KeyCode >= Keys.A && e.KeyCode <= Keys.F)) {//输入了合法的字符a~f、A~F、0~9
                    // With the defaults a byte spans 2+1+2 = 5 characters ("0xAB,"), so caret
                    // positions whose remainder is 0 or 1 lie inside a "0x" prefix and typing
                    // there is refused; remainders 2 to 4 sit among or just after the digits.
                    // Position 0 is refused unless the box is empty.
                    if ((this.SelectionStart == 0 && this.Text != "") //鼠标将光标移动到开始位置
                        || (this.SelectionStart > 0  //不是鼠标光标移动到字符串开始位置
                        && this.SelectionStart % (separatorS.Length + separatorE.Length + CHARTEXTLEN)
                        < separatorS.Length)) { //光标位于段与段之间的分隔符中
                        this.isHexCharactor = false;
                    }
                    else {
                        this.isHexCharactor = true;
                    }
                }
                else if(e.KeyCode == Keys.Back) {//退格键被按下
                    // The caret is before the first prefix, so there is nothing to erase; an empty
                    // box is left to the default handling.
                    if (this.SelectionStart == 0) {
                        if (this.Text != "") {
                            e.Handled = true;
                            this.isHexCharactor = false;
                        }
                    }
                    else {
                        // Allowed remainders run from separatorS.Length, just after a prefix, to
                        // separatorS.Length+2, just after a byte's second digit.
                        int currindex = this.SelectionStart % (separatorS.Length + separatorE.Length + CHARTEXTLEN);
                        if ((currindex < separatorS.Length) ||
                            (currindex > (separatorS.Length + CHARTEXTLEN))) {//不处于合法的位置
                            e.Handled = true;
                            this.isHexCharactor = false;
                        }
                        else {
                            // Caret right after a prefix: the caret jumps back over
                            // separatorE+separatorS to follow the previous byte's last digit. E.g.
                            // "0xAB,0xCD" with the caret at 7 moves to 4 and B is removed, and
                            // resetText reflows it to "0xAC,0xD". At 2 there is no earlier byte,
                            // so the key is dropped.
                            if (currindex == separatorS.Length) {//在前一段与该段之间的分隔符内
                                if (this.SelectionStart > (separatorS.Length + separatorE.Length)) {//之前有一个完整的段，可执行退格！
                                    this.SelectionStart -= separatorE.Length + separatorS.Length;
                                    this.isHexCharactor = true;
                                }
                                else {
                                    e.Handled = true;
                                    this.isHexCharactor = false;
                                }
                            }
                            else {
                                this.isHexCharactor = true;
                            }
                        }
                    }
                }
                else if (e.KeyCode == Keys.Delete) {//删除键被按下
                    // The caret is before the first prefix, so Delete would cut into it; the key
                    // is refused.
                    if (this.SelectionStart == 0) {
                        if (this.Text != "") {
                            e.Handled = true;
                            this.isHexCharactor = false;
                        }
                    }
                    else {
                        int currindex = this.SelectionStart % (separatorS.Length + separatorE.Length + CHARTEXTLEN);
                        if ((currindex < separatorS.Length) ||
                            (currindex > (separatorS.Length + CHARTEXTLEN))) {//不处于合法的位置
                            e.Handled = true;
                            this.isHexCharactor = false;
                        }
                        else {
                            // Caret right after a byte's second digit: if another byte follows,
                            // the caret jumps forward over separatorE+separatorS so Delete removes
                            // that byte's first digit; e.g. "0xAB,0xCD" with the caret at 4 moves
                            // to 7 and C is deleted.
                            if (currindex == (separatorS.Length + CHARTEXTLEN)) {//在该段与后一段之间的分隔符内
                                if (this.Text.Length - this.SelectionStart > (separatorS.Length + separatorE.Length)) {//之后有一个完整的段，可执行删除！
                                    this.SelectionStart += separatorE.Length + separatorS.Length;
                                    this.isHexCharactor = true;
                                }
                                else {
                                    e.Handled = true;
                                    this.isHexCharactor = false;
                                }
                            }
                            else {
                                this.isHexCharactor = true;
                            }
                        }
                    }
                }
                else {
                    this.isHexCharactor = false;
                }
            }
            // Subscribers to KeyDown still get the event, with Handled as set above.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// 文本发生变化时调用，将文本重新格式化为带分隔符的16进制显示
        /// </summary>
        /// <param name="oldIsHex">转换前是否是16进制</param>
        private bool resetText(bool oldIsHex) {
            // Text equal to lastText was set by resetText itself or by a separator setter that
            // assigned lastText first, so it is left alone; this also stops the nested
            // OnTextChanged raised by the Text assignments below from reformatting again.
            if (isHex && this.lastText != this.Text) {
                // SelectionStart is the caret after the edit; it splits the text into the parts
                // before and after the caret.
                int selStart = this.SelectionStart;
                string FrontStr, BackStr;
                if (oldIsHex) { //先前是16进制，从16进制转换过来，解析前后的文本
                    // The text is still formatted here: the joined pair is dropped from the part
                    // before the caret, leaving its leading separatorS to strip below. E.g.
                    // "0xABC" with the caret at 5 becomes "ABC".
                    FrontStr = this.Text.Substring(0, selStart).Replace(separatorE + separatorS, "");
                    // An empty lastText means the box held nothing, so the typed digits have no
                    // prefix and are taken as they stand.
                    if(this.lastText.Length != 0)
	                    if (FrontStr.IndexOf(separatorS) != 0) {//不是先前的16进制，不允许切换
                            // A front part that no longer starts with separatorS cannot be read,
                            // so the old text and caret are restored and false is returned.
                            this.Text = this.lastText;
                            this.SelectionStart = selStart;
                            return false;
                        }
                        else {
                            FrontStr = FrontStr.Substring(separatorS.Length);
                        }
                    BackStr = this.Text.Substring(selStart).Replace(separatorE + separatorS, "");
                }
                else {//不是16进制，直接解析前后文本
                    // Reached only from the IsHex setter, which has already removed the
                    // separators, so both parts are bare digits.
                    FrontStr = this.Text.Substring(0, selStart);
                    BackStr = this.Text.Substring(selStart);
                }
                //完整的文本=FrontStr+变换为16进制的光标所在字符+BackStr
                StringBuilder temp = new StringBuilder(((FrontStr.Length + BackStr.Length)/2 + 1) * (CHARTEXTLEN + separatorE.Length + separatorS.Length));

                // validcount counts the digits of the current byte, 0 to 2; a third digit closes
                // the byte with separatorE and opens the next one with separatorS.
                byte validcount = 0;
                // offset starts at the digit count before the caret and grows by the length of
                // each separator appended before it.
                int offset = FrontStr.Length;
                // E.g. "ABC" before the caret and nothing after it: A adds "0x" (offset 3+2=5), B
                // follows, and C adds "," and "0x" (offset 8), giving "0xAB,0xC" with the caret at
                // 8, just after C.
                foreach (char charactor in FrontStr) {
                    if (isHexChar(charactor)) {
                        if (validcount == CHARTEXTLEN) {
                            temp.Append(separatorE);
                            validcount = 0;
                            offset += separatorE.Length;
                        }
                        if (validcount == 0) {
                            temp.Append(separatorS);
                            offset += separatorS.Length;
                        }
                        temp.Append(charactor);
                        validcount++;
                    }
                    else {
                        // Any non-hex character rolls back the text and caret to their last
                        // accepted state.
                        this.Text = this.lastText;
                        this.SelectionStart = selStart;
                        return false;
                    }
                }

                // The digit count carries on across the caret, so bytes stay two digits long even
                // when an edit falls in the middle of one.
                foreach (char charactor in BackStr) {
                    if (isHexChar(charactor)) {
                        if (validcount == CHARTEXTLEN) {
                            temp.Append(separatorE);
                            validcount = 0;
                        }
                        if (validcount == 0) {
                            // Separators after the caret leave it where it is, but for the
                            // first byte's prefix when no digit stands before the caret.
                            if (temp.Length == 0) {
                                offset += separatorS.Length;
                            }
                            temp.Append(separatorS);
                        }
                        temp.Append(charactor);
                        validcount++;
                    }
                    else {
                        this.Text = this.lastText;
                        this.SelectionStart = selStart;
                        return false;
                    }
                }
                // lastText is assigned before Text, so the TextChanged raised by this assignment
                // finds them equal and returns at once.
                this.Text = this.lastText = temp.ToString();
                this.SelectionStart = offset;
            }
            return true;
        }

        /// <summary>
        /// 获取文本框中的发送数据
        /// </summary>
        /// <returns></returns>
        internal Byte[] GetData() {
            // Hex mode splits the text as checkHex does and parses each piece as hex; a one-digit
            // last byte is read as that value, so "0xAB,0xC" yields {0xAB, 0x0C}. A piece that
            // byte.Parse cannot read makes it throw to the caller.
            if (isHex) {
                List<byte> temp = new List<byte>();
                string[] list = this.Text.Split(new string[] { separatorE + separatorS }
                    , StringSplitOptions.RemoveEmptyEntries);//分割文本
                if (list.Length > 0) {
                    list[0] = list[0].Replace(separatorS, "");
                }
                foreach (string hex in list) {
                    if (hex.Length > 0) {
                        temp.Add(byte.Parse(hex, NumberStyles.HexNumber));
                    }
                }
                // Hex text with no bytes gives null, not an empty array.
                if (temp.Count > 0) {
                    return temp.ToArray();
                }
                else {
                    return null;
                }
            }
            else {
                if (this.Text.Length > 0) {
                    // Plain mode encodes the text with Encoding.Default; empty text falls through
                    // to null.
                    return Encoding.Default.GetBytes(this.Text);
                }
            }
            return null;
        }

        protected override void OnTextChanged(EventArgs e) {
            // resetText runs before base.OnTextChanged, so TextChanged handlers see the formatted
            // text; an exception from either is swallowed, and the event is then not raised by
            // this call.
            try {
                this.resetText(this.isHex);
                base.OnTextChanged(e);
            }
            catch {
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            // The flag is the one left by the last OnKeyDown, so a character whose key was judged
            // out of place in hex mode is dropped.
            if (isHex && !this.isHexCharactor) {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
        #endregion
    }
}
