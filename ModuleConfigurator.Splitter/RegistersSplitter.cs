/*
 * Partitions register descriptions into groups of at most splitNumber bytes each. Registers larger
 * than splitNumber are cut into consecutive chunk groups; each chunk carries a copy of the whole
 * register, and RegistersGroup.Content clips it to the chunk. Smaller registers are sorted by
 * address and packed greedily into windows that start at a register's address. When fillWithZeros
 * is false, a gap between neighbours also starts a new group. Finally, any group lying inside
 * another group is merged into that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleConfigurator.Splitter
{
    public static class RegistersSplitter
    {
        public static List<RegistersGroup> SplitRegisters(List<RegisterInfo> registerInfos, int splitNumber, bool fillWithZeros=true)
        {
            List<RegistersGroup> registerGroups = new List<RegistersGroup>();

            #region FindingGreater

            //Adding values with size > splitNumber
            foreach (var info in registerInfos.FindAll(x => x.Size > splitNumber))
            {
                // splitNumber must be positive: with zero, any register of positive size reaches
                // this division and throws DivideByZeroException. Example: Size 10 and splitNumber
                // 4 give two full chunks plus a remainder of 2, so three parts at Address,
                // Address+4 and Address+8.
                int amountSplitRegisters = info.Size / splitNumber;
                int restRegisterSize = info.Size % splitNumber;
                int amountSplitParts = amountSplitRegisters;
                if (restRegisterSize > 0)
                    amountSplitParts ++;
                int curAddress = info.Address;
                for (int i = 0; i < amountSplitRegisters; i++)
                {
                    // Each chunk gets a new RegisterInfo with the full register's address, size
                    // and content plus the part count, not a slice of the bytes.
                    registerGroups.Add(new RegistersGroup(curAddress, splitNumber){ RegisterInfos = { new RegisterInfo(info.Address, info.Size, amountSplitParts, info.Content, info.AccessMode) }});
                    curAddress += splitNumber;
                }
                if (restRegisterSize > 0)
                    registerGroups.Add(new RegistersGroup(curAddress, restRegisterSize) { RegisterInfos = { new RegisterInfo(info.Address, info.Size, amountSplitParts, info.Content, info.AccessMode) } });
            }

            #endregion

            #region FindingLesser

            var infosWithSizeLesserGlobalSize = registerInfos.FindAll(x => x.Size <= splitNumber);
            // Packing relies on ascending addresses; each window is measured from its first,
            // lowest register.
            infosWithSizeLesserGlobalSize.Sort((x1, x2) => x1.Address.CompareTo(x2.Address)); // sorting registers

            if (infosWithSizeLesserGlobalSize.Count > 0)
            {
                // The first group starts with no registers; the loop below adds this same first
                // info, which always fits because its size is at most splitNumber.
                var group = new RegistersGroup(infosWithSizeLesserGlobalSize[0].Address, infosWithSizeLesserGlobalSize[0].Size);
                registerGroups.Add(group);
                //if fillWithZeros, add null-bytes
                if (fillWithZeros)
                {
                    foreach (var info in infosWithSizeLesserGlobalSize)
                    {
                        // The window limit is fixed at the group's start plus splitNumber. Example
                        // with splitNumber 8 and a group at 0: a register at 5 of size 2 ends at 7
                        // and joins; a register at 7 of size 2 ends at 9 and opens a new group at
                        // 7.
                        if (info.Address + info.Size <= group.Address + splitNumber) //check if this is not outside of SplitNumber
                        {
                            group.RegisterInfos.Add(info);
                            // Size spans from the group start to the furthest end, so gaps between
                            // registers are included and come out as zero bytes in Content.
                            group.Size = group.RegisterInfos.Max(x => x.Address + x.Size) - group.Address;
                        }
                        else
                        {
                            group = new RegistersGroup(info.Address, info.Size);
                            group.RegisterInfos.Add(info);
                            registerGroups.Add(group);
                        }
                    }
                }
                else
                {
                    var lastInfo = infosWithSizeLesserGlobalSize[0];
                    foreach (var info in infosWithSizeLesserGlobalSize)
                    {
                        // A gap means the previous register in sorted order ends before this one
                        // starts; touching or overlapping neighbours stay together.
                        if (info.Address + info.Size <= group.Address + splitNumber &&
                            !(lastInfo.Address + lastInfo.Size < info.Address)) //check if this is not outside of SplitNumber and not contain null-bytes between this and previous values
                        {
                            group.RegisterInfos.Add(info);
                            group.Size = group.RegisterInfos.Max(x => x.Address + x.Size) - group.Address;
                        }
                        else
                        {
                            group = new RegistersGroup(info.Address, info.Size);
                            group.RegisterInfos.Add(info);
                            registerGroups.Add(group);
                        }
                        lastInfo = info;
                    }
                }
            }

            #endregion

            return CombineRegistersGroupsWithTheSameAddress(registerGroups);
        }

        private static void JoinSameBytes(List<RegisterInfo> registerInfos)
        {
            foreach (var registerInfo in registerInfos)
            {
                int address = registerInfo.Address;
                int last = registerInfo.Address + registerInfo.Content.Length - 1;
                int i = address;
                for (int j = 0; i <= last; j++, i++)
                {
                    byte currentByte = registerInfo.Content[j];
                    var findedRegisters = registerInfos.FindAll(x => x.Address <= i && i < x.Address + x.Content.Length);
                    findedRegisters.ForEach(x => currentByte |= x.Content[i - x.Address]);
                    findedRegisters.ForEach(x => { x.Content[i - x.Address] = currentByte; });
                }
            }
        }

        public static List<RegistersGroup> CombineRegistersGroupsWithTheSameAddress(List<RegistersGroup> registersGroups)
        {
            var resGroups = new List<RegistersGroup>();
            resGroups.AddRange(registersGroups);

            // A group is absorbed when another group's range fully contains it, that is, it starts
            // no earlier and ends no later. Its registers move to the first such container and it
            // is removed. Two groups with the same range merge into the later one, because the
            // earlier one is visited first.
            for (int i = 0; i < resGroups.Count; i++)
            {
                RegistersGroup curGroup = resGroups[i];
                var minFrontCurGroup = curGroup.Address;
                var maxFrontCurGroup = curGroup.Address + curGroup.Size;
                // The comparison is by reference, so the group never matches itself.
                var findedGroups = resGroups.FindAll(x => x != curGroup && (x.Address <= minFrontCurGroup && !(maxFrontCurGroup > x.Address + x.Size)));
                if (findedGroups.Count > 0)
                {
                    findedGroups[0].RegisterInfos.AddRange(curGroup.RegisterInfos);
                    resGroups.Remove(curGroup);
                    // The decrement revisits this index, which now holds the next group after the
                    // removal.
                    i--;
                }
            }

            // The result is a new list, but the RegisterInfos of containing groups have been
            // extended in place.
            return resGroups;
        }
    }
}
