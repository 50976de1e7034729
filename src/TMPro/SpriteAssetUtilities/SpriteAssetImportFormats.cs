/*
 * Lists the formats a sprite asset can be imported from.
 */
namespace TMPro.SpriteAssetUtilities
{
    public enum SpriteAssetImportFormats { None = 0, TexturePacker = 1 }
}
