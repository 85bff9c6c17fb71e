/*
 * Shows the assets and materials unlocked by a promo code in two item groups. LoadItems runs a
 * paged asset query and a material query in parallel, both using one shared cancellation source.
 * Both results go to OnLoadingComplete on the UI thread, which fills the groups and removes the
 * loading indicator. Closing the window before loading ends cancels the outstanding requests. When
 * both groups receive items, each group is limited to one row through the MaxRows attached
 * property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Dtos.AccessGroups;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.EltadorSettings.Localization;
using Eltador.Localization.Dto.Languages;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.WebServices;

namespace Eltador.Gui.Settings.Account
{
    public partial class PromoCodeItemsDialog : DialogWindow
    {
        /// <summary>
        /// Attached to each item group; it defaults to 2 and is lowered to 1 by OnLoadingComplete
        /// when both groups have items.
        /// </summary>
        public static readonly DependencyProperty MaxRowsProperty = DependencyProperty.RegisterAttached("MaxRows", typeof(int), typeof(PromoCodeItemsDialog), new PropertyMetadata(2));

        private readonly IAssetApiClient _assetApiClient;
        private readonly IMaterialClient _materialClient;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly IProductVersionReader _productVersionReader;
        private readonly ILogger _logger;
        /// <summary>
        /// Shared by both load methods; OnLoadingComplete disposes it, and OnClosed cancels it only
        /// while loading is still running.
        /// </summary>
        private readonly CancellationTokenSource _windowClosedCancellationTokenSource;
        private string _promoCode;
        private Task _loadTask;

        public static int GetMaxRows(ItemsControl obj)
        {
            return (int)obj.GetValue(MaxRowsProperty);
        }

        public static void SetMaxRows(ItemsControl obj, int value)
        {
            obj.SetValue(MaxRowsProperty, value);
        }

        public PromoCodeItemsDialog(
            IAssetApiClient assetApiClient,
            IMaterialClient materialClient,
            ILanguagesProvider languagesProvider,
            IProductVersionReader productVersionReader,
            ILogger logger)
        {
            _assetApiClient = assetApiClient;
            _materialClient = materialClient;
            _languagesProvider = languagesProvider;
            _productVersionReader = productVersionReader;
            _logger = logger;
            _windowClosedCancellationTokenSource = new CancellationTokenSource();
            // Shows a loading label with an indeterminate progress bar until OnLoadingComplete
            // clears ModalOperation.
            ModalOperation = new ModalOperation(
                Localization.Miscellaneous.Generic_Loading_Name,
                new ProgressBar
                {
                    IsIndeterminate = true,
                },
                null);

            InitializeComponent();
        }

        public void LoadItems(string code)
        {
            _promoCode = code;
            // WhenAll returns the results in argument order, assets first and then materials. The
            // continuation runs on the caller's synchronization context, so OnLoadingComplete can
            // add controls to the window. _loadTask is that continuation, so it completes only
            // after OnLoadingComplete has run.
            _loadTask = Task
                .WhenAll(
                    LoadAssetsAsync(),
                    LoadMaterialsAsync())
                .ContinueWith(
                    OnLoadingComplete,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLoadingComplete(Task<(ItemsControl Group, HeaderedContentControl[] Items)[]> task)
        {
            if (task.IsFaulted)
            {
                // Only the first inner exception is logged, even if both loads failed.
                _logger.LogException(task.Exception.InnerExceptions.First());

                MessageBox.Show(this, Localization.Assets.AssetQuery_Error_Body, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (task.IsCompleted)
            {
                // True only when every group got at least one item; then each group shrinks to one
                // row.
                var hasAssetsAndMaterials = task.Result.All(r => r.Items.Any());
                foreach (var (control, items) in task.Result)
                {
                    foreach (var headeredContentControl in items)
                    {
                        control.Items.Add(headeredContentControl);
                    }

                    if (hasAssetsAndMaterials)
                    {
                        SetMaxRows(control, 1);
                    }
                }
            }

            // Runs on every outcome, so the dialog leaves its loading state even after an error.
            _windowClosedCancellationTokenSource.Dispose();
            ModalOperation = null;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A completed _loadTask means OnLoadingComplete has already disposed the source, and
            // calling Cancel on a disposed CancellationTokenSource throws ObjectDisposedException.
            if (!_loadTask.IsCompleted)
            {
                _windowClosedCancellationTokenSource?.Cancel();
            }
        }

        private async Task<(ItemsControl Group, HeaderedContentControl[] Items)> LoadAssetsAsync()
        {
            var request = new FilterMetadataRequest
            {
                AccessGroup = new FilterAccessGroupRequest
                {
                    AccessCode = _promoCode,
                },
                WithAccessCodeOnly = true,
                Language = new FilterLanguageRequest
                {
                    IsoCodes = new OneOrMany<CultureInfo>(new[] { _languagesProvider.ActiveLanguage }),
                },
            };

            // The client version is sent only when the product version string parses; otherwise
            // the request goes out without it.
            if (EltadorClientVersion.TryParse(_productVersionReader.ReadVersion(), out var version))
            {
                request.ClientVersion = version;
            }
            var pageIndex = 0;
            var items = new List<HeaderedContentControl>();
            var assetCount = 0;
            PaginationResult<AssetResponse> page;
            // Pages are fetched until the collected count reaches TotalCount. Each asset adds one
            // item per variant, so the loop compares the asset count with TotalCount.
            do
            {
                // Example: with TotalCount 250, pages 0, 1 and 2 return 100, 100 and 50 assets,
                // and the loop ends after the third call. With TotalCount 0, a single page is
                // requested.
                page = await _assetApiClient.PageAsync(request, new PageOptions { Page = pageIndex, PageSize = 100 }, _windowClosedCancellationTokenSource.Token);
                pageIndex++;
                foreach (var asset in page.Values)
                {
                    assetCount++;
                    foreach (var variant in asset.Variants)
                    {
                        // Headers use the variant name in the active language, the same language
                        // sent in the request filter.
                        items.Add(new HeaderedContentControl
                        {
                            Header = variant.Name[_languagesProvider.ActiveLanguage],
                            Content = new Uri(variant.ThumbnailUrl),
                        });
                    }
                }
            } while (assetCount < page.TotalCount);

            return (UnlockedAssets, items.ToArray());
        }

        private async Task<(ItemsControl Group, HeaderedContentControl[] Items)> LoadMaterialsAsync()
        {
            // Materials come back in one call without paging and use the window's cancellation
            // token.
            var materials = await _materialClient.GetByAccessCodeAsync(_promoCode, _languagesProvider.ActiveLanguage, _windowClosedCancellationTokenSource.Token);
            return (UnlockedMaterials, materials.Select(m => new HeaderedContentControl
            {
                Header = m.Name,
                Content = new Uri(m.ThumbnailDownloadUrl),
            }).ToArray());
        }

        /// <summary>
        /// Closing here runs OnClosed, which cancels loading still in progress.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
