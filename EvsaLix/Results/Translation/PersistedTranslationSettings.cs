using EvsaLix.Configuration;

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Unit settings a translation provider keeps in its state (<see cref="IPersistent"/>), so
    /// they are saved and restored with it.
    /// </summary>
    public class PersistedTranslationSettings : TranslationSettings, IPersistent
    {
    }
}
