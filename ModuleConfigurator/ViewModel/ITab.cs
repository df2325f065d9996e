/*
 * A disposable tab with accent and checked flags and content; CheckedChanged carries the tab that
 * changed.
 */
using System;

namespace ModuleConfigurator.ViewModel
{
    public interface ITab : IDisposable
    {
        bool IsAccented { get; set;}
        bool IsChecked { get; set; }
        
        object Content { get; }

        void CheckWithNotification();
        void MultiCheckWithNotification(bool isChecked);

        event Action<ITab> CheckedChanged;
    }
}
