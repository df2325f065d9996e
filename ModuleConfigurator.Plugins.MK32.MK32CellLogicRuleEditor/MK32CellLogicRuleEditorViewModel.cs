/*
 * Edits a logic rule for an MK32 cell as a text formula and turns it to and from the stored
 * 32-byte cell value. UpdateValue creates the parser on first use and registers its error
 * callbacks. It then rebuilds formula text from the parameter's bytes. Each assignment to Formula
 * re-parses the text, and the callbacks update the error message, the highlight range and
 * _isValidFormula. UpdateParameterValue compiles a valid formula into 16-bit instructions, packs
 * them into 32 bytes and reports them as a spaced string. UpdateValue must run before a non-empty
 * Formula is set, because the parser is created there.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using com.calitha.goldparser;
using ModuleConfigurator.Interfaces.Plugins;
using ModuleConfigurator.Plugins.Common.LogicRules;
using Expression = ModuleConfigurator.Plugins.Common.LogicRules.Expressions.Expression;
using ModuleConfigurator.Plugins.MK32.MK32CellLogicRuleEditor.Properties;

namespace ModuleConfigurator.Plugins.MK32.MK32CellLogicRuleEditor
{
    /// <summary>
    /// MEF exports the class under IPlugin, so a composition container can find it as a plugin.
    /// </summary>
    [Export(typeof(IPlugin))]
    public class MK32CellLogicRuleEditorViewModel : CellValueEditorBase
    {
        private string _currentFormula;
        private string _errorMessage;
        private LogicRuleParser _formulaParser;
        /// <summary>
        /// Starts true in the constructor. The parser error callbacks write false straight into
        /// this field while Parse runs.
        /// </summary>
        private bool _isValidFormula;
        /// <summary>
        /// This field and the next one hold the highlight range taken from the failing token.
        /// </summary>
        private int _selectionInvalidTextLength;
        private int _selectionInvalidTextStartIndex;

        public MK32CellLogicRuleEditorViewModel()
        {
            _isValidFormula = true;
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public int SelectionInvalidTextLength
        {
            get { return _selectionInvalidTextLength; }
            set
            {
                _selectionInvalidTextLength = value;
                RaisePropertyChanged("SelectionInvalidTextLength");
            }
        }

        public int SelectionInvalidTextStartIndex
        {
            get { return _selectionInvalidTextStartIndex; }
            set
            {
                _selectionInvalidTextStartIndex = value;
                RaisePropertyChanged("SelectionInvalidTextStartIndex");
            }
        }

        public string Formula
        {
            get { return _currentFormula; }
            set
            {
                _currentFormula = value;
                RaisePropertyChanged("Formula");

                // Empty text is accepted as valid without being parsed.
                if (_currentFormula == string.Empty)
                {
                    IsValidFormula = true;
                }
                else
                {
                    // The flag is reset before parsing so only this parse's callbacks can clear
                    // it. The property is set only if the result changed, which raises one
                    // notification. Example: valid before, then a token error sets the field
                    // false; false differs from true, so IsValidFormula = false notifies.
                    bool prevIsValidFormula = _isValidFormula;
                    _isValidFormula = true;
                    _formulaParser.Parse(_currentFormula);
                    if (prevIsValidFormula != _isValidFormula)
                    {
                        IsValidFormula = _isValidFormula;
                    }

                }
            }
        }

        /// <summary>
        /// True after UpdateValue received a null or empty string. The setter is private, so
        /// UpdateValue raises its notification itself.
        /// </summary>
        public bool ValueIsNull { get; private set; }

        public bool IsValidFormula
        {
            get { return _isValidFormula; }
            set
            {
                _isValidFormula = value;
                RaisePropertyChanged("IsValidFormula");
            }
        }

        /// <summary>
        /// Fixed help text for the view on register notation, operators, precedence and an example
        /// rule.
        /// </summary>
        public string Tip
        {
            get
            {
                return @"Система   обозначений   используемая   в   программе для формирования логических правил 
в аналитическом виде:
    Mg.Nbit - Глобальная память (16 бит) общая для всех логических выходов. Доступна в течении одного 
    цикла вычислений состояний логических выходов. Очищается перед выполнением нового цикла;
    Rch{Nch}.Nbit - Регистр статуса канала измерения;
    Rchf{Nchf}.Nbit - Регистр статуса канала измерения частоты;
    Rvr.Nbit  - Регистр статуса измерения оборотных составляющих;
    Rdv.Nbit  - Регистр статуса модуля контроля;
    Rer.Nbit  - Регистр статуса ошибок;
    Rjl.Nbit  - Регистр состояния алгоритма скачка (защелки);
    Rja.Nbit  - Регистр состояния алгоритма скачка (активное состояние);
    Rtp.Nbit  - Регистр состояния алгоритма контроля уставок, 
    где  
    Nbit - номер бита в соответствующем регистре (0...15),
    {Nch} - номер канала измерения (1...4),
    {Nchf} - номер канала измерения частоты (1, 2).

Логические операции используемые в программе для формирования логических правил:
    Rx.x -> Mg.Nbit  - запись результатов вычислений логических правил в глобальную память.
    |   - логическая операция «ИЛИ»;
    ^   - логическая операция «исключающее ИЛИ»;
    &   - логическая операция «И»;
    !   - логическая операция «НЕ»;
    ( )  - допустимы скобки для определения порядка выполнения вычислений, 
    где Rx.x — бит в соответствующем регистре статуса (приведенном выше).

Приоритеты выполнения логических операций (сверху в низ по порядку):
    1)  ! 
    2)  &  
    3)  |   и   ^   равнозначны
    4)  ->  

Пример записи логического правила для светодиода Alarm в аналитическом виде:
    Логическое правило: Rtp.2 | Rtp.10 | Rtp.18 | Rjl.0 | Rjl.2 | Rjl.4 ,  где:
    Rtp.2 — флаг превышения 3-й уставки (уставка настроена на 1-й канал, общий уровень 11,2 мм/с)
    Rtp.10 — флаг превышения 11-й уставки (уставка настроена на 2-й канал, общий уровень 11,2 мм/с)
    Rtp.18 — флаг превышения 19-й уставки (уставка настроена на 3-й канал, общий уровень 11,2 мм/с)
    Rjl.0 — флаг состояния алгоритма скачка 1, защелка (скачек настроен на 1-й канал, общий уровень)
    Rjl.2 — флаг состояния алгоритма скачка 3, защелка (скачек настроен на 2-й канал, общий уровень)
    Rjl.4 — флаг состояния алгоритма скачка 5, защелка (скачек настроен на 3-й канал, общий уровень)
    Таким   образом   светодиод   Alarm   будет   светиться   в   случае   превышения   общего   уровня,   либо 
    срабатывания алгоритма скачка по любому из  3-х каналов.";
                
            }
        }

        /// <summary>
        /// Writes the field rather than IsValidFormula, so the Formula setter can compare the
        /// before and after values and notify once.
        /// </summary>
        private void TokenErrorEvent(LALRParser parser, TokenErrorEventArgs args)
        {
            ErrorMessage = string.Format(Resources.TokenError, args.Token);
            HighlightError(args.Token);
            _isValidFormula = false;
        }

        private void ParseErrorEvent(LALRParser parser, ParseErrorEventArgs args)
        {
            ErrorMessage = string.Format(Resources.ParseError, args.UnexpectedToken);
            HighlightError(args.UnexpectedToken);
            _isValidFormula = false;
        }

        /// <summary>
        /// Example: an offending token "Rxx" at position 4 gives start 4 and length 3.
        /// </summary>
        private void HighlightError(TerminalToken token)
        {
            SelectionInvalidTextStartIndex = token.Location.Position; 
            SelectionInvalidTextLength = token.Text.Length;
        }

        /// <summary>
        /// Pushes a value only when the formula is valid. If it is invalid, nothing is written and
        /// the flag is reset to true.
        /// </summary>
        public void UpdateParameterValue()
        {
            if (IsValidFormula)
            {
                var result = new StringBuilder();
                if (string.IsNullOrEmpty(_currentFormula))
                {
                    // An empty formula yields 32 zero bytes written as "0 " each.
                    byte[] logicCellsData = new byte[32];

                    foreach (var val in logicCellsData)
                    {
                        result.Append(val.ToString() + " ");
                    }
                }
                else
                {
                    // Parses again to get the tree. If the result is null, nothing is appended and
                    // OnValueChanged receives an empty string.
                    Expression expr = _formulaParser.Parse(_currentFormula);

                    if (expr != null)
                    {
                        var generator = new InstructionCodeGen();
                        expr.Accept(generator);

                        var instructions = generator.Instructions;
                        // Places the fixed word 0xF800 at index InstrNum, right after the last
                        // generated instruction.
                        instructions[generator.InstrNum] = 0xF800;

                        byte[] logicCellsData = new byte[32];
                        int offset = 0;
                        // Copies InstrNum + 1 words, two bytes each in BitConverter's platform
                        // byte order. Example: InstrNum 3 fills bytes 0 to 7 and the rest stay
                        // zero. More than 16 words would not fit, and ConstrainedCopy would throw.
                        for (int i = 0; i < generator.InstrNum + 1; ++i)
                        {
                            Array.ConstrainedCopy(BitConverter.GetBytes(instructions[i]), 0, logicCellsData, offset, 2);
                            offset += 2;
                        }

                        foreach (var val in logicCellsData)
                        {
                            // Hex without padding, so 0x0A becomes "A"; the spaces keep the values
                            // apart.
                            result.Append(val.ToString("X") + " ");
                        }
                    }
                }

                OnValueChanged(result.ToString());
            }
            else
            {
                IsValidFormula = true;
            }
        }

        /// <summary>
        /// Returns the formula text, which may be the placeholder set in UpdateValue.
        /// </summary>
        public override string ReportValue
        {
            get { return Formula; }
        }

        public override string Name 
        {
            get { return "MK32CellLogicRule"; }
        }

        /// <summary>
        /// stringValue only decides null versus present. The bytes that are decoded come from
        /// Parameter.CurrentValue.
        /// </summary>
        public override void UpdateValue(string stringValue)
        {
            if (_formulaParser == null)
            {
                _formulaParser =
                    new LogicRuleParser("ModuleConfigurator.Plugins.MK32.MK32CellLogicRuleEditor.Properties.Resources", "MK32LogicRule");
                _formulaParser.SetParseErrorHandler(ParseErrorEvent);
                _formulaParser.SetTokenErrorHandler(TokenErrorEvent);
            }

            // The placeholder goes into the field directly, bypassing the Formula setter, so it is
            // never parsed.
            if (string.IsNullOrEmpty(stringValue))
            {
                IsValidFormula = true;
                _currentFormula = "<нет значения>";
                RaisePropertyChanged("Formula");
                ValueIsNull = true;
            }
            else
            {
                var data = base.Parameter.CurrentValue as byte[];
                // Only exactly 32 bytes are decoded. Any other length leaves the formula text
                // unchanged but still marks the value as present.
                if (data != null && data.Length == 32)
                {
                    var cells = new ushort[16];

                    // i steps by two bytes while count steps by one word, so bytes 0–1 form
                    // cells[0] and bytes 30–31 form cells[15].
                    for (int i = 0, count = 0; i < data.Length; i += 2, ++count)
                    {
                        cells[count] = BitConverter.ToUInt16(data, i);
                    }

                    // Rebuilds formula text from the 16 words, reversing the packing done in
                    // UpdateParameterValue.
                    var decompeller = new Decompiler();
                    decompeller.Decompile(cells);

                    _currentFormula = decompeller.Formula;
                    RaisePropertyChanged("Formula");
                }

                ValueIsNull = false;
            }

            RaisePropertyChanged("ValueIsNull");
        }

        /// <summary>
        /// Supplies the editor's view, which is a ResourceDictionary.
        /// </summary>
        protected override ResourceDictionary GetResourceDictionary()
        {
            return new MK32CellLogicRuleEditorView();
        }
    }
}
