namespace ModuleConfigurator.Plugins.Common.LogicRules
{
    /// <summary>
    /// Абстрактный класс визитера для выделения команд действий и операндов 
    /// </summary>
    public abstract class CodeInterpreter
    {
        /// <summary>
        /// The array holds 14 words. IncrInstrIndex stops at index 12, so one word is always left
        /// free.
        /// </summary>
        public const int MAX_INSTRUCTION_NUM = 14;
        /// <summary>
        /// Depth limit of the local memory stack used for intermediate results.
        /// </summary>
        public const int MAX_MEMORY_CAPACITY = 16;

        /// <summary>
        /// Action codes occupy the top 5 bits of a word (mask 0xF800, shift 11), so values range
        /// from 0 to 31.
        /// </summary>
        public enum EAction : byte
        {
            NoAction       = 0,   // код не используется алгоритмом 
            EndOperation   = 31,  // прекращения вычислений
            MoveToReg      = 1,   // перенос операнда в регистр процессора
            MoveRegToMem   = 2,   // перенос значения в стек
            Negation       = 4,   // вычислить отрицание
            BitwiseOr      = 5,   // побитовое или
            BitwiseAnd     = 6,   // побитовое и
            BitwiseXor     = 7,   // побитовое исключающее или
        }

        /// <summary>
        /// Data area codes occupy bits 6 to 10 (5 bits). A local memory operand marks a value taken
        /// back from the stack.
        /// </summary>
        public enum EData : byte
        {
            NoData            = 0,
            SysStatusGlobal   = 1,  // системный статус
            SysStatusError    = 2,  // логическое условие аварии
            SysStatusWarning  = 3,  // логическое условие предупреждения
            MemorySetPC       = 4,  // местный программный регистр (на МПУ)
            MemoryGlobal      = 5,  // общий программный регистр
            MemoryCycle       = 6,  // цикл опроса дискретного входа
            MemoryLocal       = 7,  // результат вычислений формулы для процедуры
            StatusFrequency   = 8,  // статус конфигурации - частота вращения
            StatusVariable    = 9,  // статус конфигурации - переменная
            cnTestPoint       = 10, // контрольная точка
            cnTestStability   = 11, // обработанное значение параметра
            cnTestJumpFlag    = 12, // признак скачкообразного изменения
            cnTestJumpActive  = 13, // признак появления скачка
            cnTestTrend       = 14, // линейный тренд
        }

        /// <summary>
        /// Word layout: action in bits 11 to 15, data area in bits 6 to 10, index in bits 0 to 5.
        /// Example: MoveToReg on SysStatusError index 3 gives (1&lt;&lt;11)|(2&lt;&lt;6)|3 =
        /// 0x0883.
        /// </summary>
        public enum EMask
        {
            Action = 0xF800, // маска слова действия
            Data   = 0x07C0, // маска области данных   
            Index  = 0x003F, // маска индекса или операнда
        }

        public enum EShift
        {
            Action = 11, // смещение бита действия в слове
            Data   = 6,  // смещение бита данных в слове
            Index  = 0,  // смещение бита индекса в слове
        }

        /// <summary>
        /// Выводит содержимое памяти в регистр
        /// </summary>
        protected abstract void PullFromMemory();

        /// <summary>
        /// Выводит содержимое регистра в память
        /// </summary>
        protected abstract void PushToMemory();

        /// <summary>
        /// Выводит операнд в системный регистр
        /// </summary>
        protected abstract void MoveToReg();

        /// <summary>
        /// Присваивание
        /// </summary>
        protected abstract void Assign();

        /// <summary>
        /// Вычисляет побитовое ИЛИ
        /// </summary>
        protected abstract void BitwiseOr();

        /// <summary>
        /// Вычисляет побитовое исключающее ИЛИ 
        /// </summary>
        protected abstract void BitwiseXor();

        /// <summary>
        /// Вычисляет побитовое И 
        /// </summary>
        protected abstract void BitwiseAnd();

        /// <summary>
        /// Вычисляет отрицание 
        /// </summary>
        protected abstract void Negate();
    }
}
