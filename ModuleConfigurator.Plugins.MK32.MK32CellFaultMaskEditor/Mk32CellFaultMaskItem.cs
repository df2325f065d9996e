/*
 * Holds one mask field for the editor view model, which passes its ParseValue method in as the
 * callback.
 */
using System;
using ModuleConfigurator.Common.MVVM;

namespace ModuleConfigurator.Plugins.MK32.MK32CellFaultMaskEditor
{
    public class Mk32CellFaultMaskItem : ViewModelBase
    {
        private readonly Action parseValue;
        public Mk32CellFaultMaskItem(Action parseValue)
        {
            this.parseValue = parseValue;
        }

        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            // A change from the UI notifies the binding first and then re-encodes the whole mask
            // through the callback.
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
                parseValue();
            }
        }

        public string Name { get; set; }
        /// <summary>
        /// Sets the state and notifies without the callback, for bulk changes and for syncing from
        /// the value.
        /// </summary>
        public void UpdateCheckWithoutParse(bool isChecked)
        {
            this.isChecked = isChecked;
            RaisePropertyChanged("IsChecked");
        }
    }
}
