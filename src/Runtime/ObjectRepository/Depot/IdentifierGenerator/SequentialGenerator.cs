using System;
using System.Diagnostics;
using System.Numerics;

namespace OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Реализует генератор идентификаторов, значения которых генерируются последовательно.
    /// </summary>
    /// <typeparam name="TInstance"></typeparam>
    /// <typeparam name="TIdentifier">Numeric identifier type.</typeparam>
    public sealed class SequentialGenerator<TInstance, TIdentifier> : IIdentifierGenerator<TInstance, TIdentifier>, IRuntimeComponent
        where TInstance : class
        where TIdentifier : INumber<TIdentifier>
    {
        /// <summary>
        /// Holds the last identifier handed out, not the next one.
        /// </summary>
        private TIdentifier _CurrentValue;
        private readonly TIdentifier _Increment;

        /// <summary>
        /// Создет экземпляр класса <see cref="SequentialGenerator{TInstance,TIdentifier}"/>
        /// </summary>
        /// <param name="startingValue">
        /// Начальное значение идентификатора.
        /// Первый возвращаемый идентификатор будет равен <paramref name="startingValue"/> + <paramref name="increment"/>.
        /// </param>
        /// <param name="increment">
        /// Инкремент для каждого возвращаемого идентификатора.
        /// Значение не может быть равно нулю.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="increment"/> равен нулю.
        /// </exception>
        /// <remarks>
        /// <para>
        /// Значения инкремента отрицательны позволяют генерировать идентификаторы обратной последовательности.
        /// </para>
        /// </remarks>
        public SequentialGenerator(TIdentifier startingValue, TIdentifier increment)
        {
            // A zero increment would hand out the same identifier every time.
            if (TIdentifier.IsZero(increment)) 
                throw new ArgumentOutOfRangeException("increment", "Increment can't be zero.");

            this._CurrentValue = startingValue;
            this._Increment = increment;
        }

        /// <summary>
        /// Возвращает следующий сгенерированный идентификатор.
        /// </summary>
        /// <param name="instance">Экземпляр для которого генерируетя идентификатор.</param>
        /// <returns>Сгенерированный идентификатор.</returns>
        public TIdentifier NextIdentifier(TInstance instance)
        {
            Debug.Assert(instance != null, "Generates identifier for null instance.");

            // The value is increased before it is returned. For example, starting at 0 with
            // increment 1 yields 1, 2, 3. This is unchecked arithmetic, so passing
            // int.MaxValue wraps to a negative value.
            this._CurrentValue += this._Increment;

            return this._CurrentValue;
        }
    }
}
