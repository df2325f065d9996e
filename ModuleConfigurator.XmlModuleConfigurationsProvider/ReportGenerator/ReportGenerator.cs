/*
 * Builds the report PDF page by page with PdfSharpCore and saves it to the file given at
 * construction. Generate copies the groups, starts Write on a task and returns the state at once,
 * so the caller follows progress, cancellation and outcome through that state while Write runs.
 * Inside Write, the local functions share the current page, its graphics and the vertical position
 * y. NextLine opens pages as needed, DrawText draws at y, and WriteGroup recurses into child
 * groups one indent deeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Properties;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Utils;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider.ReportGenerator
{
    /// <summary>
    /// Writes a PDF of report groups: the module's name, then each group's title (child groups
    /// indented under it) and the names of its reporting parameters with their current values.
    /// The file is written on a worker thread; the state returned tells how it goes.
    /// </summary>
    public class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Arial where the system has it (Windows), else DejaVu Sans (Linux).
        /// </summary>
        private static readonly string FontFamily =
            new FontResolver { NullIfFontNotFound = true }.ResolveTypeface("Arial", false, false) != null ? "Arial" : "DejaVu Sans";
        /// <summary>
        /// All measures are in points. The margin applies on every side, each line is 16 high, and
        /// each nesting level moves text 12 to the right, so a top group title starts at 40 and its
        /// parameter names start at 52.
        /// </summary>
        private const double Margin = 40;
        private const double LineHeight = 16;
        private const double Indent = 12;

        private readonly string fileName;

        public ReportGenerator(string fileName)
        {
            this.fileName = fileName;
        }

        public IReportGenerateState Generate(IModuleLayout configuration, IEnumerable<IParameterGroup> groups)
        {
            var state = new ReportGenerateState(fileName);
            // The groups are enumerated here, on the caller's thread, so the task works on a fixed
            // list.
            var groupList = groups.ToList();
            Task.Run(() =>
            {
                try
                {
                    Write(configuration, groupList, state);
                }
                catch (Exception ex)
                {
                    // A failure while writing ends in an error state that carries the exception's
                    // message.
                    state.SetError(ex.Message);
                }
            });
            return state;
        }

        private void Write(IModuleLayout configuration, List<IParameterGroup> groups, ReportGenerateState state)
        {
            // Every parameter counts toward progress, whether it is reported or not. The floor of
            // 1 keeps the progress division from dividing by zero when the groups hold no
            // parameters.
            var rowsCount = Math.Max(1, groups.Sum(x => x.GetAllParametersFromParameterGroup().Count));
            var rowsDone = 0;
            var titleFont = new XFont(FontFamily, 14, XFontStyle.Bold);
            var groupFont = new XFont(FontFamily, 11, XFontStyle.Bold);
            var rowFont = new XFont(FontFamily, 10);

            using (var document = new PdfDocument())
            {
                document.Info.Title = configuration.ModuleInfo.Name;
                XGraphics graphics = null;
                PdfPage page = null;
                var y = 0.0;

                // Starts a new page when the next line does not fit on this one.
                void NextLine(double height)
                {
                    // graphics is null only before the first page, so the first call always opens
                    // a page. After that, a new page starts only when the line would cross the
                    // bottom margin.
                    if (graphics != null && y + height <= page.Height.Point - Margin)
                        return;
                    graphics?.Dispose();
                    page = document.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                }

                void DrawText(string text, XFont font, double x, XStringFormat format)
                {
                    graphics.DrawString(text ?? string.Empty, font, XBrushes.Black,
                        new XRect(x, y, page.Width.Point - Margin - x, LineHeight), format);
                }

                void WriteGroup(IParameterGroup group, int level)
                {
                    if (state.IsCancelRequested) return;
                    // Room for two lines is requested so the half-line gap and the group title
                    // land together on one page.
                    NextLine(LineHeight * 2);
                    y += LineHeight / 2;
                    DrawText(group.Name, groupFont, Margin + level * Indent, XStringFormats.TopLeft);
                    y += LineHeight;
                    foreach (var parameter in group.Parameters)
                    {
                        if (state.IsCancelRequested) return;
                        // Parameters of other IParameter kinds are always listed; XmlParameter
                        // ones are listed only when IsReporting is set.
                        if (!(parameter is XmlParameter xmlParameter) || xmlParameter.IsReporting)
                        {
                            NextLine(LineHeight);
                            var name = parameter.Format != null && !string.IsNullOrEmpty(parameter.Format.UnitMeasure)
                                ? parameter.Name + ", " + parameter.Format.UnitMeasure
                                : parameter.Name;
                            DrawText(name, rowFont, Margin + (level + 1) * Indent, XStringFormats.TopLeft);
                            // The box runs from the left margin to the right margin, and top-right
                            // alignment puts the value against the right margin on the same row as
                            // the name.
                            DrawText(parameter.CurrentValueString ?? Resources.NoValueMessage, rowFont, Margin, XStringFormats.TopRight);
                            y += LineHeight;
                        }
                        // The progress is an integer percent; for example, the 10th of 40 rows
                        // gives 25.
                        state.SetProgress(++rowsDone * 100 / rowsCount);
                    }
                    foreach (var childGroup in group.ChildGroups)
                        WriteGroup(childGroup, level + 1);
                }

                NextLine(LineHeight * 2);
                DrawText(configuration.ModuleInfo.Name, titleFont, Margin, XStringFormats.TopLeft);
                y += LineHeight * 1.5;
                foreach (var group in groups)
                    WriteGroup(group, 0);
                // The first NextLine call opened a page, so graphics is set here; it is released
                // before the document is saved.
                graphics.Dispose();

                // A cancelled report is never saved, and the return skips SetSuccess.
                if (state.IsCancelRequested)
                {
                    state.SetCanceled();
                    return;
                }
                document.Save(fileName);
            }
            state.SetSuccess();
        }
    }
}
