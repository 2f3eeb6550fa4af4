/*
 * Re-encodes XML files as UTF-16 and flattens them to indented plain text. GetUtf16ByteArray does
 * the shared work: it parses the file to learn the declared encoding and reads the raw bytes. A
 * byte order mark overrides the declaration; the bytes are then converted to little-endian UTF-16
 * and the declared name is rewritten to utf-16. ConvertToUtf16 writes that result with a BOM,
 * while ConvertToPlainText parses it without one and writes only the text nodes. Failure shows as
 * a false or null result, with any exception text in errorDetails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Utils
{
    public static class XmlHelpers
    {
        public static bool ConvertToPlainText(string filepath, string target, out string errorDetails, Encoding encoding)
        {
            errorDetails = "";
            byte[] byteXML = GetUtf16ByteArray(filepath, target, false, out errorDetails);
            if(byteXML == null)
            {
                return false;
            }

            try
            {
                var sb = new StringBuilder();
                int tab = 0;
                int txts = 0;

                // Each level of depth adds one tab, and a subtree that produced more than one text
                // line is followed by a blank line. Example: <a><b>x</b><c>y</c></a> gives x and
                // y, each after three tabs, then a blank line once a's subtree returns having
                // yielded two lines.
                void Recurse(XmlNode node)
                {
                    tab++;
                    foreach(XmlNode child in node.ChildNodes)
                    {
                        if(child.NodeType == XmlNodeType.Text && child.Value != null)
                        {
                            sb.Append(new string('\t', tab) + child.Value.ToString() + "\n");
                            txts++;
                        }
                        if(child.HasChildNodes)
                        {
                            var v = txts;
                            Recurse(child);
                            if((txts - v) > 1)
                            {
                                sb.Append("\n");
                            }
                        }
                    }
                    tab--;
                }

                var xmlDoc = new XmlDocument();
                // With no resolver, external references are not fetched while loading.
                xmlDoc.XmlResolver = null;
                // The bytes were fetched without a BOM, so they decode directly as UTF-16
                // little-endian.
                xmlDoc.LoadXml(Encoding.Unicode.GetString(byteXML));
                Recurse(xmlDoc);

                LongFile.WriteAllText(target, sb.ToString(), encoding);
                return true;
            }
            catch(Exception e)
            {
                errorDetails = string.Format("{0}", e);
            }
            return false;
        }

        public static bool ConvertToUtf16(string filepath, string target, out string errorDetails)
        {
            errorDetails = "";
            byte[] xmlBytes = GetUtf16ByteArray(filepath, target, true, out errorDetails);
            if(xmlBytes == null)
            {
                return false;
            }
            try
            {
                LongFile.WriteAllBytes(target, xmlBytes);
                return true;
            }
            catch(Exception e)
            {
                errorDetails = string.Format("{0}", e);
            }
            return false;
        }

        public static byte[] GetUtf16ByteArray(string filepath, string target, bool writeBOM, out string errorDetails)
        {
            errorDetails = "";
            try
            {
                var xmlDoc = new XmlDocument();
                // The document parsed here is used only to read the declared encoding; DTDs are
                // ignored.
                using (XmlReader xRead = XmlReader.Create(filepath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    xmlDoc.Load(xRead);

                string encodingName = null;
                // Only a declaration that is the document's first node counts; without one, or
                // with an empty encoding, UTF-8 is assumed.
                if(xmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    var xmlDeclaration = (XmlDeclaration)xmlDoc.FirstChild;
                    encodingName = xmlDeclaration.Encoding;
                }

                if(encodingName.IsNullOrEmpty())
                    encodingName = "utf-8";

                Encoding encoding = Encoding.GetEncoding(encodingName);

                byte[] data = LongFile.ReadAllBytes(filepath);
                // Files shorter than four bytes give null with errorDetails left empty.
                if(data.Length < 4)
                    return null;

                int offset = 0;
                // An FF FE start is the UTF-16 little-endian BOM and EF BB BF the UTF-8 BOM.
                // Either one overrides the declared encoding, and the UTF-8 BOM is skipped through
                // the offset.
                if(data[0] == 0xFF && data[1] == 0xFE)
                {
                    encoding = Encoding.Unicode;
                }
                else if(data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                {
                    encoding = Encoding.UTF8;
                    offset = 3;
                }

                // Data that starts with FF FE is returned unchanged, with its BOM only when
                // writeBOM asks for one.
                if(encoding == Encoding.Unicode) //Only in the rare case the xml stream is starting with the BOM
                    return writeBOM ? data : data.Skip(2).ToArray();

                data = Encoding.Convert(encoding, Encoding.Unicode, data, offset, data.Length - offset);
                // Looks for the declared name's UTF-16 bytes and splices utf-16 in their place.
                // Example: a 12-character name occupies 24 bytes from headerPos, which are
                // replaced by the 12 bytes of utf-16. When the name is not found, only the
                // optional BOM is added.
                int headerPos = Func.ByteArrayFind(data, Encoding.Unicode.GetBytes(encodingName));
                if(headerPos != -1)
                {
                    byte[] utf16Bytes = Encoding.Unicode.GetBytes("utf-16");

                    using(var ms = new MemoryStream())
                    {
                        if(writeBOM)
                        {
                            ms.WriteByte(0xFF);
                            ms.WriteByte(0xFE);
                        }

                        ms.Write(data, 0, headerPos);
                        ms.Write(utf16Bytes, 0, utf16Bytes.Length);
                        ms.Write(data, headerPos + encodingName.Length * 2, data.Length - headerPos - encodingName.Length * 2);

                        data = ms.ToArray();
                    }
                }
                else if(writeBOM)
                    data = new byte[] { 0xFF, 0xFE }.Concat(data).ToArray();

                return data;
            }
            catch(Exception e)
            {
                errorDetails = string.Format("{0}", e);
            }
            return null;
        }
    }
}
