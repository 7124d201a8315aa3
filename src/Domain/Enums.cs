/*
 * Whether a certificate category is in use; the category form offers it as radio buttons.
 */
namespace NET6.Domain.Enums
{
    public enum CategoryStatusEnum
    {
        Enabled,
        Disabled
    }
}
