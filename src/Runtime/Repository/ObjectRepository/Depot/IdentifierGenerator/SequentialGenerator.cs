using System;
using System.Diagnostics;

namespace OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Реализует генератор идентификаторов, значения которых генерируются последовательно.
    /// </summary>
    /// <typeparam name="TInstance"></typeparam>
    public sealed class SequentialGenerator<TInstance> : IIdentifierGenerator<TInstance, int>, IRuntimeComponent
        where TInstance : class
    {
        /// <summary>
        /// Holds the last identifier handed out, not the next one.
        /// </summary>
        private int _CurrentValue;
        private readonly int _Increment;

        /// <summary>
        /// Создет экземпляр класса <see cref="SequentialGenerator{TInstance}"/>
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
        public SequentialGenerator(int startingValue, int increment)
        {
            // A zero increment would hand out the same identifier every time.
            if (increment == 0) 
                throw new ArgumentOutOfRangeException("Increment can't be zero.");

            this._CurrentValue = startingValue;
            this._Increment = increment;
        }

        /// <summary>
        /// Возвращает следующий сгенерированный идентификатор.
        /// </summary>
        /// <param name="instance">Экземпляр для которого генерируетя идентификатор.</param>
        /// <returns>Сгенерированный идентификатор.</returns>
        public int NextIdentifier(TInstance instance)
        {
            Debug.Assert(instance != null, "Generates identifier for null instance.");

            // The value is increased before it is returned. For example, starting at 0 with
            // increment 1 yields 1, 2, 3. This is unchecked int arithmetic, so passing
            // int.MaxValue wraps to a negative value.
            this._CurrentValue += this._Increment;

            return this._CurrentValue;
        }
    }
}
