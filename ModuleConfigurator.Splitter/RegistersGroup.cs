/*
 * Holds a contiguous byte window (Address, Size) and the registers that fall into it, and builds
 * the window's bytes on demand. Content allocates a zeroed buffer and copies each register's
 * content into it, clipped to the window, so any gap between registers stays zero. When registers
 * overlap, the one later in RegisterInfos wins the shared bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleConfigurator.Splitter
{
    public class RegistersGroup
    {
        public RegistersGroup(int address, int size)
        {
            Address = address;
            Size = size;
            RegisterInfos = new List<RegisterInfo>();
        }

        public int Address { get; }

        /// <summary>
        /// Settable inside the assembly so the splitter can grow the window as it packs registers
        /// into it.
        /// </summary>
        public int Size { get; internal set; }

        public byte[] Content {
            get
            {
                // The buffer gets one extra zero byte only when Size is odd and the last
                // register's access mode is WriteOneAndWriteZero; otherwise it has exactly Size
                // bytes.
                byte[] res = (this.Size % 2 == 0 || this.RegisterInfos == null || this.RegisterInfos.Count < 1 ||
                              this.RegisterInfos[this.RegisterInfos.Count - 1].AccessMode !=
                              Interfaces.Configurations.ERegisterAccessMode.WriteOneAndWriteZero)
                    ? new byte[this.Size]
                    : new byte[Size + 1];
                foreach (var regInfo in this.RegisterInfos)
                    this._copyToContent(regInfo.Address, regInfo.Content, res);
                return res;
            }
        }

        public List<RegisterInfo> RegisterInfos { get; }
        
        private void _copyToContent(int sourceAddress, byte[] sourseData, byte[] destData)
        {
            // Skips empty content and sources that lie wholly outside the window; a source ending
            // exactly at Address passes this check but gets a copy length of zero.
            if (sourseData == null || sourseData.Length == 0 ||
                sourceAddress + sourseData.Length < this.Address ||
                sourceAddress >= this.Address + this.Size) return;
            int destStart = 0, sourceStart = 0, lenght = 0;
            // The offsets shift whichever side starts earlier, so the first byte copied is the
            // first byte both ranges share.
            if (this.Address < sourceAddress)
                destStart = sourceAddress - this.Address;
            else if (this.Address > sourceAddress)
                sourceStart = this.Address - sourceAddress;

            // Example: window 10..13 (Address 10, Size 4) and a 4-byte source at 8: sourceStart is
            // 2, destStart is 0, and the second case gives length 8+4-10 = 2, so source bytes 2
            // and 3 land in window bytes 0 and 1.
            if (this.Address <= sourceAddress && sourceAddress + sourseData.Length <= this.Address + this.Size)//-[#..#]--
                lenght = sourseData.Length;
            else if (this.Address >= sourceAddress && sourceAddress + sourseData.Length <= this.Address + this.Size)//--[#..#]
                lenght = sourceAddress + sourseData.Length - this.Address;
            else if (this.Address >= sourceAddress && sourceAddress+sourseData.Length>this.Address+this.Size)//--[#..]..#
                lenght = this.Size;
            else if (this.Address <= sourceAddress && sourceAddress + sourseData.Length > this.Address + this.Size)//--#[..#]
                lenght = this.Address + this.Size - sourceAddress;

            Array.Copy(sourseData, sourceStart, destData, destStart, lenght);
        }
    }
}
