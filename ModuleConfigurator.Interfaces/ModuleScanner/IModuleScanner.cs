/*
 * Module scanner with a settings visual. BeginScan passes ScanningState values to the given
 * callback.
 */
using System;
using System.Windows.Media;

namespace ModuleConfigurator.Interfaces.ModuleScanner
{
    public interface IModuleScanner
    {
        string Name { get; }

        Visual ScanSettingsWidget { get; }

        void BeginScan(Action<ScanningState> callbackState);
    }
}
