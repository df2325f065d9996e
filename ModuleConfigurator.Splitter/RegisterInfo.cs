/*
 * Describes one register to be written: its start address, its size in bytes, its content, its
 * access mode and how many parts it was split into. The shorter constructors chain to the full
 * one: one sets the split-part count to 1, the other gives an empty content array.
 */
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Splitter
{
    public class RegisterInfo
    {
        /// <summary>
        /// May differ in length from Size; RegistersGroup copies Content bytes, not Size, so an
        /// empty array adds nothing to a group's bytes.
        /// </summary>
        public byte[] Content { get; }
        public int Address { get; }
        public int Size { get; }
        public int AmountSplitParts { get; }
        public ERegisterAccessMode AccessMode { get; set; }

        public RegisterInfo(int address, int size, int amountSplitParts, byte[] content, ERegisterAccessMode accessMode)
        {
            Address = address;
            Size = size;
            AmountSplitParts = amountSplitParts;
            Content = content;
            AccessMode = accessMode;
        }

        public RegisterInfo(int address, int size, byte[] content, ERegisterAccessMode accessMode): this(address, size,1, content, accessMode)
        {
            
        }

        public RegisterInfo(int address, int size, int amountSplitParts, ERegisterAccessMode accessMode): this(address, size,amountSplitParts, new byte[0], accessMode)
        { }
        
    }
}
