/*
 * Scores a byte buffer against a set of protocols through per-protocol keyword weights, and spots
 * a transferred file's type. The constructor reads the protocol names from Protocol.txt and adds
 * an "Other" slot. For each protocol it loads the weight file into one vector per keyword, plus
 * its optional .Sim pairs of a keyword and the keyword expected next. Calculate cuts the first 50
 * bytes into tokens, sums their weight vectors into the caller's array, and adds a bonus when a
 * predicted follower appears.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;

namespace ETReporterClient
{
    public class WeigthEstimate
    {
        /// <summary>
        /// Protocol names with "Other" last; index i is position i in every weight vector and in
        /// Calculate's output.
        /// </summary>
        public string[] m_ProtocolType;
        /// <summary>
        /// Case-insensitive map from keyword to an ArrayList holding one weight per protocol, with
        /// 0 where a protocol's file has no entry.
        /// </summary>
        Hashtable m_ProtocolParallel;
        /// <summary>
        /// After construction this includes "Other" and equals m_ProtocolType.Length, which is the
        /// size Calculate's weight array needs.
        /// </summary>
        public int m_ProtocolCount;

        Hashtable m_FileExt;
        /// <summary>
        /// Lookup is case-sensitive, which works because Calculate uppercases tokens first.
        /// </summary>
        Hashtable m_FileTransCmd;

        public WeigthEstimate()
        {
            FileExtTree();
            FileTransCommand();

            try
            {
                // The first line is the count, then one name per line; an empty file leaves the
                // count at 0, so only "Other" is stored.
                StreamReader sr = new StreamReader("Protocol.txt");
                string str;
                if ((str = sr.ReadLine()) != null)
                {
                    m_ProtocolCount = int.Parse(str);
                }
                m_ProtocolType = new string[m_ProtocolCount+1];
                for (int i = 0; i < m_ProtocolCount; i++)
                {
                    m_ProtocolType[i] = sr.ReadLine();
                }
                m_ProtocolType[m_ProtocolType.Length - 1] = "Other";
                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // A missing file or a non-numeric count is logged and rethrown, so no instance
                // exists without a name list.
                throw new Exception("ERR");
            }

            m_ProtocolParallel = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            m_PreWord = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            m_ProtocolCount = m_ProtocolType.Length;

            // "Other" has no weight file, so its vector position is never set and its score stays
            // 0.
            for (int i = 0; i < m_ProtocolCount-1; i++)
            {
                try
                {
                    StreamReader sr = new StreamReader("Protocol\\" + m_ProtocolType[i] + ".protocol");
                    string str = null;
                    while ((str = sr.ReadLine()) != null)
                    {
                        try
                        {
                            // Lines are "keyword weight"; a line with too few fields or an
                            // unparsable weight is dropped by the empty catch.
                            string[] strS = str.Split(' ');
                            if (!m_ProtocolParallel.ContainsKey(strS[0]))
                            {
                                // A keyword's vector is created on its first sighting in any
                                // protocol; later protocol files fill their own positions in the
                                // same vector.
                                ArrayList list = new ArrayList(m_ProtocolCount);
                                for (int j = 0; j < m_ProtocolCount; j++)
                                {
                                    list.Add((double)0);
                                }
                                list[i] = double.Parse(strS[1]);
                                m_ProtocolParallel.Add(strS[0], list);
                            }
                            else
                            {
                                ((ArrayList)m_ProtocolParallel[strS[0]])[i] = double.Parse(strS[1]);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    sr.Close();

                    //预检索器
                    try
                    {
                        // This file is optional; each line maps its first word to the uppercased
                        // second word and protocol i. A key already added by any protocol makes
                        // Add throw, which ends this file through the inner catch.
                        sr = new StreamReader("ProSim\\"+m_ProtocolType[i]+".Sim");
                        while ((str = sr.ReadLine()) != null)
                        {
                            string[] strS = str.Split(' ');
                            if (strS.Length < 2)
                            {
                                continue;
                            }
                            m_PreWord.Add(strS[0],new NextKey(strS[1].ToUpper(),i));
                        }
                        Console.WriteLine(m_ProtocolType[i]);
                        sr.Close();
                    }
                    catch (Exception) { sr.Close(); }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        void FileExtTree()
        {
            m_FileExt = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            m_FileExt.Add("EXE",(byte)1);
            m_FileExt.Add("VXD",(byte)2);
            m_FileExt.Add("DLL",(byte)3);
            m_FileExt.Add("DOC",(byte)4);
            m_FileExt.Add("BAT",(byte)5);
            m_FileExt.Add("BIN",(byte)6);
            m_FileExt.Add("ZIP",(byte)7);
            m_FileExt.Add("HTM",(byte)8);
            m_FileExt.Add("PPT",(byte)9);
            m_FileExt.Add("EXL",(byte)10);
            m_FileExt.Add("MP3",(byte)11);
            m_FileExt.Add("ISO",(byte)12);
            m_FileExt.Add("RAR",(byte)13);
            m_FileExt.Add("TXT",(byte)14);
        }

        void FileTransCommand()
        {
            m_FileTransCmd = new Hashtable();
            m_FileTransCmd.Add("RETR", null);
            m_FileTransCmd.Add("STOR", null);
            m_FileTransCmd.Add("GET", null);
        }

        /// <summary>
        /// Predicted next token and the protocol index that earns the bonus.
        /// </summary>
        struct NextKey
        {
            public string KeyWord;
            public int ProtocolType;
            public NextKey(object key,object type)
            {
                KeyWord = (string)key;
                ProtocolType = (int)type;
            }
        }

        Hashtable m_PreWord;
        /// <summary>
        /// proWeight needs m_ProtocolCount entries and is zeroed first, so it holds only this
        /// buffer's scores; fileType stays 0xFF unless a known extension is found.
        /// </summary>
        public bool Calculate(ref byte[] data,ref double[] proWeight,ref byte fileType)
        {
            for (int i = 0; i < m_ProtocolCount; i++)
            {
                proWeight[i] = 0;
            }

            fileType = 0xFF;
            byte[] keyWord = new byte[1000];
            ArrayList  _arrList = null;
            bool fileTrans = false;

            // A 120-byte line is judged on bytes 0 to 49 only.
            int len = data.Length > 50 ? 50 : data.Length;//只取前50个字符去判断，较快

            int count = 0;
            NextKey nextKey = new NextKey();
            int selectType = -1;

            for (int i = 0; i < len; i++)
            {
                Array.Clear(keyWord, 0, count);
                count = 0;
                if (data[i] >= 'A' && data[i] <= 'Z' || data[i] >= 'a' && data[i] <= 'z')
                {
                    //关键字开头
                    keyWord[count] = data[i];
                    count++;
                    i++;
                    for (; i < len; i++)
                    {
                        if ((data[i] >= 'A' && data[i] <= 'Z') || (data[i] >= 'a' && data[i] <= 'z'))//A-Z a-z
                        {
                            keyWord[count] = data[i];
                            count++;
                        }
                        else
                        {
                            // Step back so the outer increment lands on the byte that ended the
                            // run: for "GET /", "GET" is scored, the space yields nothing and '/'
                            // becomes its own token.
                            i--;
                            break;
                        }
                    }
                }
                else if (data[i] >= '0' && data[i] <='9')
                {
                    //数字开头
                     keyWord[count] = data[i];
                    count++;
                    i++;
                    for (; i < len; i++)
                    {
                        if (data[i] >= '0' && data[i] <= '9')
                        {
                            keyWord[count] = data[i];
                            count++;
                        }
                        else
                        {
                            i--;
                            break;
                        }
                    }

                }
                else if ((data[i] > 0x20 && data[i] < 0x30) || data[i] == 0x3a || data[i] == 0x40)
                {
                    //特殊词语
                    keyWord[count] = data[i];
                    count++;

                    // Bytes 0x21 to 0x2F, ':' and '@' are one-byte tokens. After a transfer
                    // command, the three bytes after a '.' are tested as an extension: in "RETR
                    // a.zip" the '.' at 6 leaves len 10 > 9, "zip" gives fileType 7, and i skips
                    // the letters.
                    if (fileTrans && data[i] == '.')
                    {
                        //是否文件
                        if (len > i + 3)
                        {
                            string fileex = Encoding.ASCII.GetString(data, i + 1, 3);
                            if (m_FileExt.ContainsKey(fileex))
                            {
                                fileType = (byte)m_FileExt[fileex];
                                fileTrans = false;
                                i += 3;
                            }
                        }
                    }

                }
                else if ((i == 0) && data[i] == 0x02)
                {
                    //Bind请求
                    keyWord[count] = data[i];
                    count++;
                    i++;
                    // Only at offset 0 do 0x02 0x04 0x05 0x3F form one token; on a mismatch i
                    // steps back and continue drops the partial token, so the mismatched byte is
                    // read again.
                    if (i < len && data[i] ==0x04)
                    {
                        keyWord[count] = data[i];
                        count++;
                    }
                    else
                    {
                        i--;
                        continue;
                    }
                    i++;
                    if (i < len && data[i] == 0x05)
                    {
                        keyWord[count] = data[i];
                        count++;
                    }
                    else
                    {
                        i--;
                        continue;
                    }
                    i++;
                    if (i < len && data[i] == 0x3F)
                    {
                        keyWord[count] = data[i];
                        count++;
                    }
                    else
                    {
                        i--;
                        continue;
                    }
                }

            //转成ASCII字符串
            if (count > 0)
            {
                string str = Encoding.ASCII.GetString(keyWord, 0, count).ToUpper();
                // The flag stays set until an extension matches, so the file name may come several
                // tokens later.
                if (!fileTrans && m_FileTransCmd.ContainsKey(str))
                {
                    //是否文件传输
                    fileTrans = true;
                }

                //选择协议
                _arrList = (ArrayList)m_ProtocolParallel[str];

                if (_arrList != null)
                {
                    for (int j = 0; j < m_ProtocolCount; j++)
                    {
                        proWeight[j] += (double)_arrList[j];
                    }
                }

                // A prediction survives non-matching tokens until it is met or replaced, and a
                // token that meets one is not taken as a new pre-word. With a .Sim line "MAIL
                // FROM" for protocol 3, the data "MAIL FROM" adds 2 to protocol 3 on top of both
                // tokens' weights.
                if (selectType!= -1 && nextKey.KeyWord.CompareTo(str) == 0)
                {
                    proWeight[selectType] += 2; //前预关键的权值
                    selectType = -1;
                }
                else if (m_PreWord.ContainsKey(str))
                {
                    nextKey = (NextKey)m_PreWord[str];
                    selectType = nextKey.ProtocolType;
                }
            }
            }
            return false;
        }

    }
}
