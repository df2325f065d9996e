namespace ModuleConfigurator.Interfaces.Configurations
{
    /// <summary>
    /// Интерфейс масштабирования значения.
    /// </summary>
    public interface IFormatMeasure
    {
        /// <summary>
        /// Формат отображения полученного значения.
        /// </summary>
        /// <remarks>Нужно для упрощения жизни клиентов библиотеки.</remarks>
        string StringFormat { get; }

        /// <summary>
        /// Единица измерения отображенного значения.
        /// </summary>
        /// <remarks>Нужно для упрощения жизни клиентов библиотеки.</remarks>
        string UnitMeasure { get; }

        /// <summary>
        /// A-Коэффициент линейной функции <code>y = ax + b</code> к значению полученному от протокола.
        /// </summary>
        double? Coeff_A { get; }

        /// <summary>
        /// B-Коэффициент линейной функции <code>y = ax + b</code> к значению полученному от протокола.
        /// </summary>
        /// <remarks>
        /// Параметр A обязателен!
        /// 
        /// Если в xml файле указан диапазон (с боков квадратные скобки), но отсутствует параметр "B", то параметр B вычисляется автоматически по следующей формуле:
        /// B = <i>Кmin</i> x <i>(Кmax - Кmin) / (Dmax - Dmin)</i>; где
        ///     <i>Кmin</i> - нижняя граница указанного диапазона;
        ///     <i>Кmax</i> - верхняя граница указанного диапазона;
        ///     <i>Dmin</i> - минимально возможное значение для байта, WORD и тд.;
        ///     <i>Dmax</i> - максимально возможное значение для байта, WORD и тд.
        /// </remarks>
        double? Coeff_B { get; }

        /// <summary>
        /// Максимальное значение.
        /// </summary>
        /// <remarks>При вычислении данное значение имеет больший приоритет.</remarks>
        double? MaxValue { get; }

        /// <summary>
        /// Минимальное значение.
        /// </summary>
        /// <remarks>При вычислении данное значение имеет больший приоритет.</remarks>
        double? MinValue { get; }

        /// <summary>
        /// Возвращает строковое представление еденицы измерения с учетом формата.
        /// </summary>
        /// <param name="value">Значение подлежащее конвертации.</param>
        /// <returns>Отображаемое значение.</returns>
        string GetStringValue(double value);

        /// <summary>
        /// Возвращает состояние принятого значения для вывода на экран.
        /// </summary>
        /// <param name="value">Значение подлежащее обработке.</param>
        /// <returns>Состояние значения.</returns>
        EValueAdmission IsAdmissible(double value);

        /// <summary>
        /// Масштабирует значение - умножает/делит на коэффициенты Coeff_A и Coeff_B.
        /// </summary>
        /// <param name="value">Значение подлежащее масштабированию.</param>
        /// <returns>Масштабированное значение</returns>
        double ScaleValue(double value);

        /// <summary>
        /// Размасштабирует значение - умножает/делит на инверсированные коэффициенты Coeff_A и Coeff_B.
        /// </summary>
        /// <param name="value">Значение подлежащее размасштабированию.</param>
        /// <returns>Размасштабированное значение</returns>
        double UnScaleValue(double value);
    }
}
