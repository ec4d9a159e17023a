/*
 * A mutable holder for one instance's attach data: its identifier plus three flags, set either
 * through the four-argument constructor or through the properties. The parameterless constructor
 * leaves every member at its default.
 */
namespace OverStore.Runtime.ObjectRepository.Attacher
{
    public sealed class InstanceAttachInfo<TIdentifier>
    {
        public InstanceAttachInfo(TIdentifier identifier, bool isInstanceNew, bool generateNewIdentifier, bool areInstanceDataChanged)
        {
            Identifier = identifier;

            IsInstanceNew = isInstanceNew;
            GenerateNewIdentifier = generateNewIdentifier;
            AreInstanceDataChanged = areInstanceDataChanged;
        }

        public InstanceAttachInfo()
        {
        }

        public TIdentifier Identifier { get; set; }

        public bool IsInstanceNew { get; set; }

        public bool GenerateNewIdentifier { get; set; }

        public bool AreInstanceDataChanged { get; set; }
    }
}
