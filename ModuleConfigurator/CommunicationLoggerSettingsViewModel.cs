using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Common.MVVM;
using ModuleConfigurator.View;

namespace ModuleConfigurator
{
    /// <summary>
    /// Модель представления окна межмодульного взаимодействия.
    /// </summary>
    public class CommunicationLoggerSettingsViewModel
    {
        /// <summary>
        /// Создает модель представления окна межмодульного взаимодействия.
        /// </summary>
        public CommunicationLoggerSettingsViewModel()
        {
            RichTextBox = new System.Windows.Controls.RichTextBox();
            RichTextBox.Document.Blocks.Clear();
            ShowAlarmLogicRequests = true;
            ShowTestRequests = true;
        }

        /// <summary>
        /// Показывать ли запросы системы самотестирования.
        /// </summary>
        public bool ShowAlarmLogicRequests { get; set; }
        
        /// <summary>
        /// Показывать ли тестовые запросы.
        /// </summary>
        public bool ShowTestRequests { get; set; }

        /// <summary>
        /// Компонент RichTextBox.
        /// </summary>
        public System.Windows.Controls.RichTextBox RichTextBox { get; set; }

        /// <summary>
        /// Посылает отформатированый вывод в RichTextBox окна межмодульного взаимодействия.
        /// </summary>
        /// <param name="stateEventArgs">Данные о состоянии операции обмена данными с модулем.</param>
        public void SendTheMessageToRichTextBox(CommunicationStateEventArgs stateEventArgs)
        {
            // Test requests are dropped here, before any dispatcher work, when ShowTestRequests is
            // off. ShowAlarmLogicRequests is not checked.
            if (!ShowTestRequests && stateEventArgs.IsTestRequest) return;

            // The log can be written from a communication thread, so the paragraph is built and
            // added on the UI dispatcher. BeginInvoke does not wait, so the caller never blocks on
            // the UI.
            Locator.VisualController.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var color = (stateEventArgs.IsSuccess ? Brushes.Green : Brushes.Red);
                    // Each byte is printed as two hex digits with spaces between, e.g. {1, 255}
                    // gives "01 FF". A timed-out exchange has no response and shows empty brackets.
                    var message = "Запрос: [" + string.Join(" ", stateEventArgs.Request.Select(x => x.ToString("X2")))
                                        + "]\nОтвет:   [" + string.Join(" ", (stateEventArgs.Response ?? new byte[0]).Select(x => x.ToString("X2")))
                                        + "]\nСостояние: [" + (stateEventArgs.IsSuccess ? "Успешно" : "Ошибка") + "]";


                    var blocksCollection = RichTextBox.Document.Blocks;
                    blocksCollection.Add(new Paragraph(new Run(message)) { Foreground = color });

                    // Only the newest 100 paragraphs are kept. Each add removes at most one old
                    // block, so the count stays at 100 once it is reached.
                    if (RichTextBox.Document.Blocks.Count > 100)
                        RichTextBox.Document.Blocks.Remove(RichTextBox.Document.Blocks.FirstBlock);

                    RichTextBox.ScrollToEnd();
                }));
        }
    }
}
