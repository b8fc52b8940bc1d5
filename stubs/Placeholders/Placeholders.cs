// Stand-in for asset-store packages that the game imports and never calls: one placeholder type a namespace, so each `using` compiles.
namespace SpriteGlow { public class SpriteGlowPlaceholder { } }
namespace DarkTonic.MasterAudio { public class MasterAudioPlaceholder { } }
namespace TeamUtility.IO { public class TeamUtilityPlaceholder { } }
namespace Tacticsoft { public class TacticsoftPlaceholder { } }
namespace PreviewLabs { public class PreviewLabsPlaceholder { } }
namespace Pixelplacement { public class PixelplacementPlaceholder { } }
namespace Ninja { public class NinjaPlaceholder { } }
namespace GameDataEditor { public class GameDataEditorPlaceholder { } }
namespace UnityStandardAssets.ImageEffects { public class ImageEffectsPlaceholder { } }
namespace UnityEngine.UI.Extensions { public class UIExtensionsPlaceholder { } }
