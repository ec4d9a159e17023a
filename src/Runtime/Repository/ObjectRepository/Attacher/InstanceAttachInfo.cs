/*
 * Carries immutable attach data: the instance's identifier plus flags for whether the instance is
 * new, whether a new identifier must be generated, and whether its data changed. All four values
 * are set only by the constructor, because each setter is private.
 */
namespace OverStore.Runtime.Repository.ObjectRepository.Attacher
{
    public sealed class InstanceAttachInfo<TIdentifier>
    {
        public InstanceAttachInfo(TIdentifier identifier,
            bool isInstanceNew,
            bool generateNewIdentifier,
            bool areInstanceDataChanged)
        {
            Identifier = identifier;
            IsInstanceNew = isInstanceNew;
            GenerateNewIdentifier = generateNewIdentifier;
            AreInstanceDataChanged = areInstanceDataChanged;
        }

        /// <summary>
        /// Identifier of existing instance
        /// </summary>
        public TIdentifier Identifier { get; private set; }

        public bool IsInstanceNew { get; private set; }

        public bool GenerateNewIdentifier { get; private set; }

        public bool AreInstanceDataChanged { get; private set; }
    }
}
