using System;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// Size bytes of the module's memory from Address (a byte offset, see
    /// XmlConstants.AddressMultiplicator).
    /// </summary>
    public class XmlRegister : IRegister
    {
        /// <summary>
        /// A register of the layout: its addresses are written in hex.
        /// </summary>
        public XmlRegister(int address, int size, ERegisterAccessMode accessMode)
        {
            Address = address;
            Size = size;
            AccessMode = accessMode;
            Content = new byte[size];
            AddressUseHex = true;
        }

        public XmlRegister(int address, bool useHex, int size) : this(address, size, ERegisterAccessMode.ReadWrite)
        {
            AddressUseHex = useHex;
        }

        public event Action<IRegister> ContentChanged;

        public int Address { get; }

        public bool AddressUseHex { get; set; }

        public int Size { get; }

        public byte[] Content { get; }

        public ERegisterAccessMode AccessMode { get; }

        /// <summary>
        /// Copies the part of sourceData (which starts at sourceAddress) that overlaps this register.
        /// </summary>
        public void CopyToContent(int sourceAddress, byte[] sourceData, bool isFinalCopy)
        {
            var start = Math.Max(Address, sourceAddress);
            var end = Math.Min(Address + Size, sourceAddress + sourceData.Length);
            if (end > start)
                Array.Copy(sourceData, start - sourceAddress, Content, start - Address, end - start);
            if (isFinalCopy)
                ContentChanged?.Invoke(this);
        }
    }
}
