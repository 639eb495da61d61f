namespace EvsaLix
{
    /// <summary>
    /// A subscriber that states its <see cref="Sequence"/>; others go <see cref="Sequence.Last"/>.
    /// </summary>
    public interface ISequenceable
    {
        Sequence Sequence { get; }
    }
}
