// The product's own DevExpress skin: a blank placeholder, since its art is not part of this source.
namespace DevExpress.UserSkins
{
    public class VlmSkin
    {
    }
}
