/*
 * Holds one shortcut as three modifier flags plus a key code; Program keeps an ordered array of
 * these, one per command.
 */
using System.Windows.Forms;

namespace TCPUDP
{
    /// <summary>
    /// 一个快捷键：修饰键与按键
    /// </summary>
    internal class MyShortcutKey
    {
        internal bool IsAlt;
        internal bool IsCtrl;
        internal bool IsShift;
        internal Keys KeyCode;

        internal MyShortcutKey(bool isAlt, bool isCtrl, bool isShift, Keys keyCode)
        {
            IsAlt = isAlt;
            IsCtrl = isCtrl;
            IsShift = isShift;
            KeyCode = keyCode;
        }
    }
}
