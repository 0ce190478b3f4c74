/*
 * Picks a 16-pixel icon for a render graph node from its node type, using the icon provider that
 * IconProviderManager returns for the requested UI theme. One shared instance is reached through
 * Instance.
 */
using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
    internal class RcmrRenderGraphNodeIconFactory
    {
        /// <summary>
        /// Lazy&lt;T&gt; given only a factory is thread-safe, so the shared instance is created
        /// once, on the first access to Instance.
        /// </summary>
        private static readonly Lazy<RcmrRenderGraphNodeIconFactory> lazy = new Lazy<RcmrRenderGraphNodeIconFactory>(() => new RcmrRenderGraphNodeIconFactory());

        public static RcmrRenderGraphNodeIconFactory Instance { get => lazy.Value; }

        /// <summary>
        /// The constructor is public, so other instances can be created besides the shared one; the
        /// class keeps no state, so they behave alike.
        /// </summary>
        public RcmrRenderGraphNodeIconFactory() { }

        public BitmapImage GetIconForRenderGraphNode(RcmrRenderGraphNode renderGraphNode, UITheme theme)
        {
            // The provider is looked up on each call, so each call gets the icons for the theme
            // passed in.
            var iconProvider = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_16);

            BitmapImage icon = null;

            switch (renderGraphNode.NodeType)
            {
                case RcmrRenderGraphNodeTypeEnum.Root:
                    icon = iconProvider.RootIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.TileRoot:
                    icon = iconProvider.TileRootIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.TileGroup:
                    icon = iconProvider.TileGroupIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.TileLayer:
                    icon = iconProvider.TileLayerIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.ModelRoot:
                    icon = iconProvider.ModelRootIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.ModelGroup:
                    icon = iconProvider.ModelGroupIcon;
                    break;

                case RcmrRenderGraphNodeTypeEnum.ModelLayer:
                    icon = iconProvider.ModelLayerIcon;
                    break;

                // Any other node type gets null, which callers must handle.
                default:
                    break;
            }

            return icon;
        }
    }
}
