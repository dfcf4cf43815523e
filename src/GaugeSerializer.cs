/*
 * Saves and restores a gauge's settings as XML through reflection. The gauge registers
 * GaugeSerializerItem entries naming its properties. Save reads each property through its getter,
 * turns it into text with a TypeConverter, and writes one element per entry under a root named
 * after the gauge's full type name, with list contents written as child elements. Load walks the
 * XML in document order, matches each element name to a public property of the gauge, converts the
 * text back and calls the setter, so registration order becomes restore order. The file, string
 * and XmlDocument overloads all run through the Stream overloads using a FileStream or
 * MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Reflection;
namespace System.Windows.Forms.DataVisualization.Gauges
{
    /// <summary>
    /// One registration: the object a list property is read from, the property name, the type
    /// written as OwnerType, and the element name.
    /// </summary>
    internal struct GaugeSerializerItem 
    {
        public readonly object Objeto;
        public readonly string Nome;
        public readonly Type Tipo;
        public readonly string Tag;
        public GaugeSerializerItem(object objeto,string nome,Type tipo,string tag)
        {
            Objeto = objeto;
            Nome = nome;
            Tipo = tipo;
            Tag = tag;
        }
    }
    /// <summary>
    /// Keeps the gauge it serializes and the ordered list of registrations. Duplicates are allowed,
    /// and each one writes its own element.
    /// </summary>
    internal class GaugeSerializer
    {
        private GaugeBase owner;
        private List<GaugeSerializerItem> serializedItems = new List<GaugeSerializerItem>();
        
        public GaugeSerializer(GaugeBase owner)
        {
            this.owner = owner;
        }

        public void Add(GaugeSerializerItem item)
        {
            serializedItems.Add(item);
        }

        /// <summary>
        /// An existing file is cut to zero length before writing, otherwise a new one is created;
        /// the using block closes the file after the stream overload has flushed.
        /// </summary>
        public void Save(string resultPath)
        {    
            FileStream resultFile;
            
            if (!File.Exists(resultPath))
                resultFile = new FileStream(resultPath, FileMode.CreateNew);
            else
                resultFile = new FileStream(resultPath, FileMode.Truncate);
            using (resultFile)
                Save(resultFile);
        }

        public void Save(Stream resultStream)
        {
           
            // The writer is flushed but never closed, which leaves resultStream open so the
            // MemoryStream overloads can rewind and read it.
            XmlWriter writer = new XmlTextWriter(resultStream, Encoding.UTF8);
            // Passing true writes standalone="yes" in the XML declaration.
            writer.WriteStartDocument(true);
            writer.WriteStartElement(owner.GetType().FullName);
            Type propType;
            object objeto;
            TypeConverter converter = null;
            foreach (GaugeSerializerItem item in serializedItems)
            {
                // A missing property, or one whose value is null, comes back as an empty string of
                // type string and is written as an empty element.
                GetPropertie(owner, item.Nome, out propType, out objeto);
                converter = TypeDescriptor.GetConverter(propType);
                writer.WriteStartElement(item.Tag);
                writer.WriteAttributeString("OwnerType", item.Tipo.FullName);
                // The branch is chosen by item.Tipo, the type recorded at registration, not by the
                // value's own type; the image branch writes base64 of PNG bytes.
                if (typeof(Image).IsAssignableFrom(item.Tipo))
                    writer.WriteString(Convert.ToBase64String(ImageToByteArray(objeto as Image)));
                else
                    writer.WriteString(converter.ConvertToString(objeto));
                // A list property's converter text, such as "(Collection)" from the standard
                // collection converter, comes before child elements. Each item gets one element
                // named by its full type name, holding one element per public property with its
                // converted text. Load looks for that marker to restore the items.
                if (typeof(IList).IsAssignableFrom(propType)){
                    // The list is fetched again from item.Objeto rather than reusing objeto; for
                    // the gauge's own registrations, both come from the owner.
                    IList collection = (IList)item.Objeto.GetType().InvokeMember(item.Nome, BindingFlags.GetProperty, null, item.Objeto, null);
                    Type tipo = null;
                    foreach (object itemColecao in collection) {
                         tipo = itemColecao.GetType();
                         writer.WriteStartElement(tipo.FullName);
                         foreach (PropertyInfo prop in tipo.GetProperties()) {
                             // Every public property of each item is written, read-only ones
                             // included; Load later skips those that have no setter.
                             writer.WriteElementString(prop.Name, TypeDescriptor.GetConverter(prop.PropertyType).ConvertToString(prop.GetValue(itemColecao,null)));
                         }
                         writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        public void Save(XmlDocument resultDocument)
        {
            // Writes into memory, then rewinds so XmlDocument.Load reads from the start.
            MemoryStream resultStream = new MemoryStream();
            Save(resultStream);
            resultStream.Position = 0;
            resultStream.Seek(0, SeekOrigin.Begin);
            resultDocument.Load(resultStream);
        }

        public void Save(out string resultString)
        {
            MemoryStream resultStream = new MemoryStream();
            Save(resultStream);
            resultStream.Position = 0;
            resultStream.Seek(0, SeekOrigin.Begin);
            // The StreamReader detects the UTF-8 byte order mark the writer emits, so the mark
            // does not appear at the start of the string.
            resultString = new StreamReader(resultStream).ReadToEnd();
        }

        public void Load(string contentPath)
        {
            // A missing file is reported here as FileNotFoundException before any stream is
            // opened.
            if (!File.Exists(contentPath))
                throw new FileNotFoundException("Arquivo não encontrado.", contentPath);
            using (FileStream contentFile = new FileStream(contentPath, FileMode.Open))
                Load(contentFile);
        }

        public void Load(Stream contentStream)
        {
            // Seeking is required because the stream is rewound to position 0, so reading always
            // starts at the beginning whatever the caller's position.
            if (!contentStream.CanRead || !contentStream.CanSeek) throw new EndOfStreamException("O Stream não pode ser lido.");            
            contentStream.Position = 0;
            contentStream.Seek(0, SeekOrigin.Begin);
            StreamReader strReader = new StreamReader(contentStream);
            XmlTextReader reader = new XmlTextReader(strReader);
            // With no resolver, external entities and DTDs referenced by the document are not
            // fetched.
            reader.XmlResolver = null;
            TypeConverter converter = null;
            MethodInfo metodoSet = null;
            // propType starts as the serializer's own type and then keeps whatever the last
            // OwnerType attribute gave, so an element without attributes reuses the previous
            // element's type.
            Type propType = this.GetType();
            string elementText = string.Empty, elementName = string.Empty;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element )
                {
                    // The root element carries the gauge's type name rather than a property and is
                    // passed over; its children are handled in the following iterations.
                    if ( reader.Name == owner.GetType().FullName)
                        continue;
                    // Elements whose names match no public property of the gauge are ignored.
                    if (ContainsPropertie(owner, reader.Name, out metodoSet))
                    {
                        //pegando o tipo do objeto
                        if (reader.HasAttributes )
                        {
                            reader.MoveToAttribute(0);
                            // Type.GetType with a bare full name searches only the calling
                            // assembly and mscorlib, so image types such as "System.Drawing.Bitmap"
                            // resolve to null and are looked up in System.Drawing below; any other
                            // name Save writes is the owner's own type, such as a gauge derived in
                            // the caller's assembly. Only the first attribute is read, and Save
                            // writes OwnerType alone.
                            propType = Type.GetType(reader.Value);
                            if( propType == null )
                                propType = typeof(Image).Assembly.GetType(reader.Value) ?? owner.GetType();

                            reader.MoveToElement();
                        }
                        elementName = reader.Name;
                        
                        // ReadString returns the element's leading text and stops at the first
                        // markup, which leaves the reader on the first child element when a list
                        // has contents.
                        elementText = reader.ReadString();
                        // Image text is base64 of PNG bytes from Save, and empty text becomes a
                        // null picture.
                        if (typeof(Image).IsAssignableFrom(propType))
                            metodoSet.Invoke(owner, new object[] { ByteArrayToImage(Convert.FromBase64String(elementText)) }); 
                    //trabalhando com as coleções
                        else if (elementText.Equals("(Collection)")) {
                            // The gauge's existing list is filled in place: its current items are
                            // kept and restored ones are appended.
                            IList propriedadeValue = (IList)owner.GetType().InvokeMember(elementName, BindingFlags.GetProperty, null, owner, null);
                            // If ReadString stopped on the list's own end tag, the list element
                            // had no children and nothing is added.
                            if (reader.Name != elementName) {
                                do {
                                    string tipoName = reader.Name;
                                    // A name that does not resolve gives null, and the check below
                                    // rejects it with an XmlException before any instance is
                                    // created.
                                    Type tipoItem = Type.GetType(tipoName);
                                    if (!IsCollectionItemType(propriedadeValue, tipoItem))
                                        throw new XmlException("Tipo de item não suportado pela coleção: " + tipoName);
                                    // Requires a public parameterless constructor. The new item
                                    // starts with its defaults, and only properties found in the
                                    // XML overwrite them.
                                    object objeto = Activator.CreateInstance(tipoItem);
                                    Type tipo = objeto.GetType();
                                    object propValue = null;//preciso desse objeto para checar se é nulo
                                    do {
                                        if (reader.NodeType == XmlNodeType.Element)
                                            if (ContainsPropertie(objeto, reader.Name, out metodoSet) && metodoSet != null) {
                                                // The current value picks the converter. A non-null
                                                // default is converted from text with its runtime
                                                // type's converter; a null default gets the raw
                                                // string, and a setter that refuses a string is
                                                // skipped.
                                                propValue = tipo.InvokeMember(reader.Name, BindingFlags.GetProperty, null, objeto, null);
                                                if ( propValue != null) {
                                                    converter = TypeDescriptor.GetConverter(propValue.GetType());
                                                    metodoSet.Invoke(objeto, new object[] { converter.ConvertFromString(reader.ReadString()) });
                                                } else {
                                                    try{
                                                        metodoSet.Invoke(objeto, new object[] { reader.ReadString() });
                                                    } catch { 
                                                        //alguns items podem não ser serializados por incompatibilidade 
                                                    }
                                                }
                                                
                                            }
                                        } while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != tipoName)) ;
                                    
                                        // The item is added only after its closing tag is reached,
                                        // so it is complete when it enters the list.
                                        propriedadeValue.Add(objeto);
                                        // Moves past the item's end tag; the outer loop stops at
                                        // the list's own end tag, or here if the document ends.
                                        if (!reader.Read()) break;
                                } while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName) ;
                            }
                       } else
                        {
                            try
                            {
                                // The converter comes from the current value's runtime type, so a
                                // property holding null makes GetType throw and ends in the catch.
                                // For example, with MinValue text "50", a float value gives a
                                // single-precision converter and 50 reaches the setter, which may
                                // still refuse it.
                                converter = TypeDescriptor.GetConverter(propType.InvokeMember(reader.Name,BindingFlags.GetProperty,null,owner,null).GetType());
                                metodoSet.Invoke(owner, new object[] { 
                                    converter.ConvertFromString(elementText) 
                                });
                              
                            }
                            catch
                            {
                                // A read-only property has no setter, so the Invoke above throws
                                // and the element is skipped here; when a setter exists, it is
                                // given an empty string instead.
                                if (metodoSet != null)
                                    metodoSet.Invoke(owner, new object[] { string.Empty });
                                continue;
                            }
                        }
                        
                    } 
                }
            }
            
            // Closing the StreamReader also closes contentStream, so a stream passed in by a
            // caller cannot be read again afterwards.
            strReader.Close();    
        }

        public void Load(XmlDocument contentDocument)
        {
            MemoryStream contentStream = new MemoryStream();
            // The document is saved into memory and read back, so the stream overload does all the
            // parsing.
            contentDocument.Save(contentStream);
            contentStream.Position = 0;
            contentStream.Seek(0, SeekOrigin.Begin);
            Load(contentStream);
        }

        public void Load(ref string contentString)
        {
            // UTF-8 bytes match the encoding that Save declares; the ref parameter is only read.
            MemoryStream contentStream = new MemoryStream(Encoding.UTF8.GetBytes(contentString));
            contentStream.Position = 0;
            contentStream.Seek(0, SeekOrigin.Begin);
            Load(contentStream);
        }

        private void GetPropertie(object instance, string name, out Type propertieType, out object propertieValue) {
            
            try {
                // Any failure here, including a missing property or a null value whose GetType
                // throws, is caught below.
                propertieValue = instance.GetType().InvokeMember(name, BindingFlags.GetProperty ,null,instance,null);
                propertieType = propertieValue.GetType();
            } catch {
                {
                    propertieValue = string.Empty;
                    propertieType = typeof(string);
                }                         
            }
        }

        private static bool IsCollectionItemType(IList collection, Type candidate)
        {
            // Null, abstract and interface types are refused because Load must create the item
            // with Activator.CreateInstance.
            if (collection == null || candidate == null || candidate.IsAbstract || candidate.IsInterface)
                return false;
            Type collectionType = collection.GetType();
            Type itemType = typeof(object);
            // The element type comes from an IList<T> interface if the collection has one,
            // otherwise from its int indexer's return type; failing both, it stays object.
            foreach (Type iface in collectionType.GetInterfaces())
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    itemType = iface.GetGenericArguments()[0];
                    break;
                }
            if (itemType == typeof(object))
            {
                PropertyInfo indexer = collectionType.GetProperty("Item", new Type[] { typeof(int) });
                if (indexer != null)
                    itemType = indexer.PropertyType;
            }
            if (!itemType.IsAssignableFrom(candidate))
                return false;
            // When the element type is only object, any class would pass, so the candidate must
            // also come from the collection's own assembly. An ArrayList's indexer returns object,
            // for example, so only types defined alongside ArrayList are accepted.
            return itemType != typeof(object) || candidate.Assembly == collectionType.Assembly;
        }

        private bool ContainsPropertie(object instance, string name, out MethodInfo setMethodResult)
        {
             // Names match exactly and case-sensitively against the public properties; a read-only
             // property still returns true, with a null setter.
             foreach (PropertyInfo prop in instance.GetType().GetProperties())
                if (prop.Name == name)
                {
                    setMethodResult = prop.GetSetMethod();
                    return true;
                }
             setMethodResult = null;
             return false;
        }

        /// <summary>
        /// Always PNG, whatever format the image was loaded from, so restored pictures come back as
        /// PNG. No picture gives no bytes, which ByteArrayToImage turns back into null.
        /// </summary>
        private byte[] ImageToByteArray(Image img){
            if (img == null)
                return new byte[0];
            // Writes into memory and returns a copy of the written bytes.
            MemoryStream stream = new MemoryStream();
            img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return stream.ToArray();
        }

        private Image ByteArrayToImage(byte[] buffer)
        {
            if (buffer.Length == 0)
                return null;
            MemoryStream stream = new MemoryStream(buffer);
            // The stream is not disposed because an Image created from a stream needs it open for
            // the image's lifetime; true keeps embedded color management and false skips
            // validating the data.
            return Image.FromStream(stream, true, false);
        }
    }
}
