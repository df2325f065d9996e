using System.Windows;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Plugins;

namespace ModuleConfigurator.Communicators.ModbusRtu.Widgets
{
    /// <summary>
    /// A widget with one communicator of its own, found by the communicator's name; its settings
    /// template is in ModbusRtuCommunicatorsView.
    /// </summary>
    public abstract class ModbusRtuCommunicatorWidgetBase<TCommunicator> : CommunicatorWidgetBase
        where TCommunicator : ModbusRtuCommunicatorBase, new()
    {
        private readonly TCommunicator communicator = new TCommunicator();

        public override ICommunicator Communicator
        {
            get { return communicator; }
        }

        public override string Name
        {
            get { return communicator.Name; }
        }

        /// <summary>
        /// The settings were set on the communicator: the view's bindings read them again.
        /// </summary>
        public override void UpdateView()
        {
            RaisePropertyChanged(nameof(Communicator));
        }

        protected override ResourceDictionary GetResourceDictionary()
        {
            return new ModbusRtuCommunicatorsView();
        }
    }
}
