/*
 * Result of one batch of registers in a request: the registers, a success flag and a message.
 */
using System.Collections.Generic;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces.Communicators
{
    public class RegistersOperationInfo
    {
        public IEnumerable<IRegister> Registers { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
