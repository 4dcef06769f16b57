/*
 * Turns XML text and files into IGraphSerializer wrappers (XmlHelper) and hands manifest sections
 * to registered loaders. It also packs serializers into base64 strings of LZMA-compressed data and
 * back. PackBase64 writes 5 bytes of LZMA properties, then the 8-byte uncompressed length, then
 * the compressed stream. UnpackBase64 reads that same layout. Parsing from text sets XmlResolver
 * to null, so external resources referenced by the XML are not fetched.
 */
using System.Collections.Generic;
using SevenZip.Compression;
using SevenZip.Compression.LZMA;
using System;
using System.IO;
using System.Text;


using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Resources {
  public class ResourceManager {
    /// <summary>
    /// Registering the same element name again replaces the earlier loader.
    /// </summary>
    public void AddManifestLoader(string elementName, IManifestLoader loader) {
      manifestLoaders[elementName] = loader;
    }

    /// <summary>
    /// Loaders are called in the element order of the XML, not in registration order. Elements
    /// without a loader are skipped.
    /// </summary>
    public void LoadManifestXml(IGraphSerializer battleworldsdata) {
      // load manifests in order
      string name;
      foreach(IGraphSerializer childNode in battleworldsdata.GetChildNodes("*")) {
        name = childNode.Name;
        if(manifestLoaders.ContainsKey(name)) {
          manifestLoaders[name].LoadManifest(childNode);
        }
      }
    }

    /// <summary>
    /// The root must be battleworldsdata. Otherwise the serializer is null and the call above
    /// throws on GetChildNodes.
    /// </summary>
    public void LoadManifestXml(string xmlData) {
      LoadManifestXml(GetDataAsSerializer(xmlData, "battleworldsdata"));
    }

    /// <summary>
    /// Creates a fresh document holding only the named root element; it matches the static
    /// CreateSerializer(string).
    /// </summary>
    public IGraphSerializer GetSerializer(string rootnodename) {
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      System.Xml.XmlElement root = doc.CreateElement(rootnodename);
      doc.AppendChild(root);
      XmlHelper helper = new XmlHelper(root);
      return helper;
    }

    public IGraphSerializer GetFileAsSerializer(string filename, string rootnodename) {
      string xml = GetFileContents(filename);
      return GetDataAsSerializer(xml, rootnodename);
    }

    public IGraphSerializer GetDataAsSerializer(string data, string rootnodename) {
      return GetSerializerFromXml(data, rootnodename);
    }

    /// <summary>
    /// Malformed XML makes LoadXml throw an XmlException.
    /// </summary>
    public IGraphSerializer GetSerializerFromXml(string data, string rootnodename) {
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml(data);

      // If the document root has a different name, the indexer returns null and so does this.
      System.Xml.XmlElement root = doc[rootnodename];
      return root == null ? null : new XmlHelper(root);
    }

    /// <summary>
    /// Throws if the file doesn't exist. The StreamReader detects the encoding from a byte-order
    /// mark and otherwise reads UTF-8.
    /// </summary>
    public string GetFileContents(string filename) {
      using(System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
        System.IO.StreamReader reader = new System.IO.StreamReader(stream);

        string contents = reader.ReadToEnd();

        stream.Close();
        return contents;
      }
    }

    /// <summary>
    /// FileMode.Create truncates an existing file. The writer isn't disposed, so the Flush is what
    /// moves its buffered text into the stream before it closes.
    /// </summary>
    public void WriteFileContents(string filename, string data) {
      using(System.IO.Stream stream = new System.IO.FileStream(filename, System.IO.FileMode.Create)) {
        System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
        writer.Write(data);
        writer.Flush();
        stream.Close();
      }
    }

    /// <summary>
    /// Unlike GetSerializerFromXml, this wraps doc[rootnodename] directly, so a different root
    /// gives an XmlHelper over null instead of null.
    /// </summary>
    public static IGraphSerializer CreateSerializer(string data, string rootnodename) {
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml(data);

      XmlHelper helper = new XmlHelper(doc[rootnodename]);
      return helper;
    }

    public static IGraphSerializer CreateSerializer(string rootnodename) {
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      System.Xml.XmlElement root = doc.CreateElement(rootnodename);
      doc.AppendChild(root);

      XmlHelper helper = new XmlHelper(root);
      return helper;
    }

    /// <summary>
    /// The StreamWriter with Encoding.UTF8 writes the UTF-8 preamble first, and it is counted in
    /// the stored length. Seek rewinds the stream so the encoder reads from its start.
    /// </summary>
    public static string PackBase64(IGraphSerializer dataNode) {

      // original data stream
      MemoryStream encodedData = new MemoryStream();
      StreamWriter encodedDataWriter = new StreamWriter(encodedData, Encoding.UTF8);
      encodedDataWriter.Write(dataNode.GetAsString());
      encodedDataWriter.Flush();
      encodedData.Seek(0, 0);

      // enconded data stream
      MemoryStream inputStream = new MemoryStream();

      SevenZip.Compression.LZMA.Encoder encoder = new SevenZip.Compression.LZMA.Encoder();
      encoder.WriteCoderProperties(inputStream);
      // BitConverter writes the long length as 8 bytes in machine byte order, which UnpackBase64
      // reads back the same way.
      inputStream.Write(BitConverter.GetBytes(encodedData.Length), 0, 8);
      encoder.Code(encodedData, inputStream, encodedData.Length, -1, null);
      inputStream.Flush();

      // convert to base64
      return Convert.ToBase64String(inputStream.ToArray());
    }

    /// <summary>
    /// Reverses PackBase64. The root defaults to battleworldsdata, and the whole decompressed XML
    /// is written to the log.
    /// </summary>
    public static IGraphSerializer UnpackBase64(string data, string rootNode = "battleworldsdata") {

      // decode base64 string to stream
      byte[] decodedData = Convert.FromBase64String(data);
      MemoryStream compressedData = new MemoryStream(decodedData);

      // decoded stream
      MemoryStream outputStream = new MemoryStream();

      // read lzma properties header (always 5 bytes and equal)
      byte[] properties2 = new byte[5];
      compressedData.Read(properties2, 0, 5);

      // read length header (sourcelen = 64 bits, equal)
      byte[] length = new byte[8];
      compressedData.Read(length, 0, 8);
      long lenght = BitConverter.ToInt64(length, 0);

      // decode LZMA encoded data to plain text
      SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
      decoder.SetDecoderProperties(properties2);
      // The stored length tells the decoder how many output bytes to produce. Reading with
      // Encoding.UTF8 drops the preamble that PackBase64 wrote.
      decoder.Code(compressedData, outputStream, compressedData.Length, lenght, null);
      outputStream.Flush();
      outputStream.Seek(0, 0);

      StreamReader reader = new StreamReader(outputStream, Encoding.UTF8);
      string decompressedXml = reader.ReadToEnd();

      Logger.Log(decompressedXml, LogLevel.Log);

      // create serializer
      return CreateSerializer(decompressedXml, rootNode);
    }

    /// <summary>
    /// Keyed by the manifest element name that each loader handles.
    /// </summary>
    private Dictionary<string, IManifestLoader> manifestLoaders = new Dictionary<string, IManifestLoader>();
  }
}
