/*
 * Wraps a byte buffer and a length as command text. setCommand writes space-joined words into the
 * buffer as single bytes, and parse reads the first length bytes back as ASCII and splits them on
 * spaces. The buffer comes in by reference and is written in place, so anything else holding that
 * array sees the new text.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MonitorNetwork
{
    public class VmcContainer : ISdcpContainer
    {
        private byte[] data;
        private ushort length;

        /// <summary>
        /// Keeps the given array itself, not a copy, and later writes into it from index 0.
        /// </summary>
        public VmcContainer(ref byte[] dt, UInt16 len)
        {
            data = dt;
            length = len;
        }

        public ushort dataLength
        {
            get { return (length); }
            // The setter ignores its value; the length changes only through setCommand.
            set {; }
        }
        // data containerにコマンドをデータとして格納する
        // stringToData()
        private void stringToData(string str)
        {
            // Each char is cast to a byte, keeping its low 8 bits, so ASCII text maps to one byte
            // per char; "STATget x" sets length to 9. The buffer must hold at least str.Length
            // bytes.
            length = (ushort)str.Length;
            for (ushort i = 0; i < length; i++)
            {
                data[i] = (byte)(str[i]);
            }
        }
        private string dataToString()
        {
            // Bytes above 127 decode as '?' under ASCII.
            return (Encoding.ASCII.GetString(data, 0, length));
        }
        
        // commandをセットする。
        // (VMC)カテゴリ　コマンド　を設定する（パラメータ）文字列
        public void setCommand(string category, string cmd)
        {
            string str;

            str = category;
            str += " ";
            str += cmd;

            stringToData(str);
        }
        public void setCommand(string category, string cmd, string cmd2)
        {
            string str;

            str = category;
            str += " ";
            str += cmd;
            str += " ";
            str += cmd2;

            stringToData(str);
        }

        public void setCommand(string category, string cmd, string cmd2, string cmd3)
        {
            string str;

            str = category;
            str += " ";
            str += cmd;
            str += " ";
            str += cmd2;
            str += " ";
            str += cmd3;

            stringToData(str);
        }
        
        /// <summary>
        /// Fills argList and returns the number of fields, or returns 0 with null when there are no
        /// fields, as with empty text. For example, "STATget abc 3" gives 3 fields. TextFieldParser
        /// reads one line and honours double-quoted fields, so a quoted part may contain spaces.
        /// </summary>
        public int parse(out  string[] argList)
        {
            TextFieldParser textFieldParser;
            string str = dataToString();
            StringReader sr = new StringReader(str);
            try
            {
                textFieldParser = new TextFieldParser(sr);
            }
            catch (Exception)
            {
                argList = null;
                return (0);
            }

            textFieldParser.TextFieldType = FieldType.Delimited;
            textFieldParser.SetDelimiters(" ");
            argList = textFieldParser.ReadFields();
            textFieldParser.Dispose();

            if (argList == null)
            {
                return (0);
            }
            else
            {
                return (argList.Count<string>());
            }

        }

    }

}
