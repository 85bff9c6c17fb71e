/*
 * Keeps a yes/no favorite flag on 3D views in a shared parameter bound to the views category.
 * SetFavorite makes sure the parameter exists, then writes the flag only when it differs from the
 * stored value. A change is committed and assimilated into one undo step; otherwise the
 * transaction and its group are rolled back. IsFavorite only reads the flag, treating a family
 * document or a missing parameter as not favorite.
 */
namespace MaterialConversion
{
    #region Namespace Imports

    using System;

    using Autodesk.Revit.DB;

    #endregion

    /// <summary>
    /// Service to set or remove a favorite.
    /// </summary>
    public class ViewFavoriteService
    {
        #region Private Static Members

        /// <summary>
        /// Static, so every instance uses one spec; the fixed GUID identifies the same shared
        /// parameter in each document, and YesNo values are read and written as integers.
        /// </summary>
        private static readonly SharedParameterSpec FavoriteBuiltInParameterInfo = new SharedParameterSpec(
            Guid.Parse("4937196f-8942-6fe4-84b5-46bd47fbb253"),
            nameof(FavoriteBuiltInParameterInfo),
            new[] { BuiltInCategory.OST_Views },
            "カテゴリ",
            ParameterType.YesNo);

        #endregion

        #region Private Members

        private readonly ActivityCounter _crashAvoider;

        private readonly Logger _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="ViewFavoriteService"/>.
        /// </summary>
        /// <param name="crashAvoider">The activity counter.</param>
        /// <param name="logger">The logger.</param>
        public ViewFavoriteService(
            ActivityCounter crashAvoider,
            Logger logger)
        {
            _crashAvoider = crashAvoider;
            _logger = logger;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets favorite, if set to true, removes favorite, if it is set to false.
        /// </summary>
        /// <param name="view">The view to set favorite.</param>
        /// <param name="favorite">Favorite state.</param>
        public void SetFavorite(View3D view, bool favorite)
        {
            var document = view.Document;

            // The scope is opened before the transaction group and disposed after it, so it spans
            // parameter creation, the write and the commit or rollback.
            using (_crashAvoider.BeginScope())
            {
                using (var transactionGroup = new TransactionGroup(document))
                {
                    using (var transaction = new Transaction(document))
                    {
                        // The group starts before the parameter is ensured, so whatever that step
                        // commits is assimilated or rolled back together with the flag change.
                        var transactionGroupStatus = transactionGroup.Start(
                            Eltador.Localization.Revit.Views_SetFavorites_Name);

                        var transactionActionExecuted = false;

                        // A failure here is only logged; if the parameter then cannot be found,
                        // nothing is written and the whole group is rolled back.
                        try
                        {
                            // ensure parameter
                            FavoriteBuiltInParameterInfo.CreateSharedParameter(document);
                        }
                        catch (Exception exception)
                        {
                            Log2.LogException(_logger, exception);
                        }

                        var transactionStatus = transaction.Start(
                            Eltador.Localization.Revit.Views_SetFavorites_Name);

                        var favoriteParameter = FavoriteBuiltInParameterInfo.GetParameter(view);

                        if (favoriteParameter != null)
                        {
                            // Any positive integer counts as favorite: 1 gives true, 0 gives
                            // false.
                            var isFavorite = favoriteParameter.AsInteger() > 0;

                            // Writing only on a real change avoids empty undo entries; for
                            // example, asking for true when the stored value is 1 takes the
                            // rollback path.
                            if (favorite != isFavorite)
                            {
                                var value = favoriteParameter.Set(favorite ? 1 : 0);

                                transactionActionExecuted = true;
                            }
                        }

                        if (transactionActionExecuted)
                        {
                            var commitStatus = transaction.Commit();

                            // Assimilate merges the group's transactions into a single undo entry
                            // under the group's name.
                            var assimilateStatus = transactionGroup.Assimilate();
                        }
                        else
                        {
                            transaction.RollBack();

                            // ReSharper disable once RedundantAssignment
                            var rollbackStatus = transactionGroup.RollBack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the view is marked as favorite.
        /// </summary>
        /// <param name="view">The view to check.</param>
        /// <returns>True if the view is a favorite, otherwise false.</returns>
        public bool IsFavorite(View3D view)
        {
            // Family documents are answered without looking up the parameter.
            if (view.Document.IsFamilyDocument)
            {
                return false;
            }

            var favoriteParameter = FavoriteBuiltInParameterInfo.GetParameter(view);

            // A view with no such parameter, such as one in a document where it was never created,
            // counts as not favorite.
            if (favoriteParameter == null)
            {
                return false;
            }

            return favoriteParameter.AsInteger() > 0;
        }
        #endregion
    }
}
