/*
 * Reads the category catalog from a Couchbase Lite database held by a static DatabaseManager and
 * turns each document into a CategoryController. One of Sincronizar, InicializarCatalogo or
 * InicializarSinSincronizar must run first, because every reader except GetDataBase uses
 * databaseManager directly. Each query selects every document and reads its properties from the
 * dictionary stored under the nombreDB key. MapearMerchierToCategoria then builds the model. Child
 * links are pipe-separated id strings, which GetTodosProductosPorCategoria follows through
 * GetProductosIdPorCategoria and GetCategoriaPorCategoria to collect product ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
	public partial class CategoryController : Category
	{
		/// <summary>
		/// Inclusive lower bound of the main-category id range used by GetCategoriasPrincipales.
		/// Together with the exclusive MaximaCategoriaId, the accepted ids run from 100 to 999.
		/// </summary>
		private const int MinimaCategoriaId = 100;
		/// <summary>
		/// This upper bound is also returned by GetIdMaximoCategoriasPrincipales.
		/// </summary>
		private const int MaximaCategoriaId = 1000;

		/// <summary>
		/// Shared by all static methods. Each initializer replaces it with a new instance. While it
		/// is still null, readers that call GetLocalDataBase on it throw NullReferenceException.
		/// </summary>
		private static DatabaseManager databaseManager;

		/// <summary>
		/// Used in two ways: as the name given to DatabaseManager, and as the key under which each
		/// query row holds its document's properties.
		/// </summary>
		private static string nombreDB = "merchier";

		/// <summary>
		/// Opens the local database before handing bucket 2 from BucketController to Sincronizador,
		/// so the sync step runs against a started database. Calling it again replaces
		/// databaseManager.
		/// </summary>
		public static void Sincronizar()
		{
			databaseManager = new DatabaseManager(nombreDB);
			databaseManager.IniciarDataBase();

			Bucket bucket = BucketController.GetBucket(2);
			Sincronizador.Sincronizar(bucket);
		}

		/// <summary>
		/// Unlike GetDataBase, this does not null-check databaseManager, so it throws when no
		/// initializer has run.
		/// </summary>
		public static Couchbase.Lite.Database GetDatabase()
		{
			return databaseManager.GetLocalDataBase();
		}

		/// <summary>
		/// Creates the manager without calling IniciarDataBase, then runs a pull replication on the
		/// thread pool. It passes a one-element array holding DatabaseManager.User, and false as
		/// the last argument. databaseManager is assigned before the task starts, so readers can
		/// use it as soon as this returns. The returned Task finishes when StartReplicationAsync
		/// finishes, and its exceptions surface through that Task.
		/// </summary>
		public static Task InicializarCatalogo()
		{
			databaseManager = new DatabaseManager(nombreDB);

			return Task.Run(async () => {
				await databaseManager.StartReplicationAsync(
				new[]
				{
					DatabaseManager.User,
				},
				ReplicatorType.Pull,
				 false
				);

			});
		}

		/// <summary>
		/// Opens the local database without any replication, for working with data already on the
		/// device.
		/// </summary>
		public static void InicializarSinSincronizar()
		{
			databaseManager = new DatabaseManager(nombreDB);
			databaseManager.IniciarDataBase();
		}

		/// <summary>
		/// Loads every row just to count them. Returns true as soon as the database holds a single
		/// document of any kind.
		/// </summary>
		public static bool CatalogoCargado()
		{
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database));
			var result = query.Execute().AllResults();
			return result.Count > 0;
		}

		/// <summary>
		/// Writes every document's property dictionary as a JSON array to categoria1.json in the
		/// MyDocuments folder.
		/// </summary>
		public static void GenerarJSONDatabase()
		{
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database));
			var result = query.Execute().AllResults();
			var text = "[";
			if (result.Count > 0)
			{
				foreach (var res in result)
				{
					// A row without the nombreDB dictionary gives null here, which JsonConvert
					// writes as the text null inside the array.
					var dictionary = res.GetDictionary(nombreDB);

					// Each element is followed by a comma; the last one is trimmed below. Two
					// documents produce "[{...},{...}]", and an empty database produces "[]".
					text +=
						JsonConvert.SerializeObject(dictionary) +
						",";
				}
			}
			text = text.TrimEnd(',') + "]";


			var filename = "categoria1.json";
			var filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
			// File.WriteAllText replaces any earlier export with the same name.
			File.WriteAllText(filepath, text);
		}

		public static Couchbase.Lite.Database GetDataBase()
		{
			return databaseManager?.GetLocalDataBase();
		}

		/// <summary>
		/// Maps every document that has the nombreDB dictionary into a CategoryController and
		/// returns them in query order. Rows whose mapping gives null are dropped.
		/// </summary>
		public static List<CategoryController> GetAllLocalData()
		{
			List<CategoryController> categoias = new List<CategoryController>();

			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				foreach (var res in result)
				{
					var dictionary = res.GetDictionary(nombreDB);
					if (dictionary != null)
					{
						var merchier = MapearMerchierToCategoria(dictionary);
						if (merchier != null)
						{
							categoias.Add(merchier);
						}
					}
				}
			}

			var productosId = new List<long>();

			var merchiersProductos = new List<CategoryController>();
			categoias.ForEach(cat =>
			{
				if (!string.IsNullOrEmpty(cat.ProductosCadena))
				{
					merchiersProductos.Add(cat);
					var ids = Extensions.DivideByPipeList(cat.ProductosCadena);
					ids.ForEach(id =>
					{
						// Leading zeros are stripped before parsing, so "0042" becomes 42. An id
						// made only of zeros strips to an empty string, and long.Parse throws
						// FormatException. A non-numeric id throws the same way, and either one
						// aborts the whole call.
						productosId.Add(long.Parse(id.TrimStart('0')));
					});
				}
			});

			productosId = productosId.OrderBy(p => p).ToList();

			var idsRepetidos = productosId.Where(p => p == 163203 || p == 163281).ToList();

			var prductosSinDuplicados = productosId.Distinct().ToList();



			return categoias;
		}

		/// <summary>
		/// Runs an unfiltered query and maps only its first row. Returns null when the database is
		/// empty or that row lacks the nombreDB dictionary.
		/// </summary>
		public static CategoryController GetAllMerchier(long id)
		{
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				var dictionary = result[0].GetDictionary(nombreDB);

				if (dictionary != null)
				{
					return MapearMerchierToCategoria(dictionary);
				}
			}

			return null;
		}

		/// <summary>
		/// Matches documents whose id property equals the given number and maps the first match.
		/// Returns null when nothing matches.
		/// </summary>
		public static CategoryController GetCategiriaPorId(long id)
		{
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database))
					.Where(Expression.Property("id").EqualTo(Expression.Long(id)));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				var dictionary = result[0].GetDictionary(nombreDB);

				if (dictionary != null)
				{
					return MapearMerchierToCategoria(dictionary);
				}
			}

			return null;
		}


		/// <summary>
		/// Main categories are the active documents whose CategoryId falls in [MinimaCategoriaId,
		/// MaximaCategoriaId).
		/// </summary>
		public static List<CategoryController> GetCategoriasPrincipales()
		{
			var categoias = new List<CategoryController>();

			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database));
			var result = query.Execute().AllResults();


			if (result.Count > 0)
			{
				foreach (var res in result)
				{
					var dictionary = res.GetDictionary(nombreDB);
					// A document whose id reads as the text "null" is skipped before mapping.
					if (dictionary != null && dictionary.GetString("id") != "null")
					{
						var merchier = MapearMerchierToCategoria(dictionary);
						if (merchier != null)
						{
							categoias.Add(merchier);
						}
					}
				}
			}

			// Items with an Orden value come first, sorted by Orden ascending. Example: active ids
			// 150 (order 2), 120 (order 1), 99 and 1000 give 120 then 150. 99 is below the range,
			// and 1000 hits the exclusive upper bound.
			return categoias
				.Where(p => p.CategoryId >= MinimaCategoriaId && p.CategoryId < MaximaCategoriaId && p.Activo == true)
				.OrderByDescending(p => p.Orden.HasValue)
				.ThenBy(p => p.Orden).ToList();
		}

		/// <summary>
		/// Returns false when no document has this id or the first match lacks the dictionary.
		/// Otherwise returns the first match's active flag, which reads false when the property is
		/// missing.
		/// </summary>
		public static bool GetCateforiaActivo(long id)
		{
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database))
					.Where(Expression.Property("id").EqualTo(Expression.Long(id)));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				var dictionary = result[0].GetDictionary(nombreDB);

				return dictionary != null && dictionary.GetBoolean("active");
			}

			return false;
		}
		public static List<CategoryController> GetCategoriaPorCategoria(string categoriasCadena)
		{
			var categoias = new List<CategoryController>();
			// Spaces are removed and empty segments dropped, so "101 | 102|" becomes ["101",
			// "102"]. A null argument throws on Replace. A non-numeric segment makes long.Parse
			// throw FormatException.
			var ids = categoriasCadena.Replace(" ", string.Empty).Split('|').Where(p => !string.IsNullOrEmpty(p)).ToArray();

			IExpression[] idsExpression = new IExpression[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				idsExpression[i] = Expression.Long(long.Parse(ids[i]));
			}


			var database = databaseManager.GetLocalDataBase();

			// The IN filter returns every document whose id is one of the parsed numbers, not
			// necessarily in the order they were written.
			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database))
					.Where(Expression.Property("id").In(idsExpression));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				foreach (var res in result)
				{
					var dictionary = res.GetDictionary(nombreDB);
					if (dictionary != null)
					{
						var merchier = MapearMerchierToCategoria(dictionary);
						if (merchier != null)
						{
							categoias.Add(merchier);
						}
					}
				}
			}

			// Only active categories are kept, sorted by Orden ascending, so callers get display
			// order rather than the order of ids in the string.
			return categoias.Where(p => p.Activo).OrderBy(p => p.Orden).ToList();
		}

		/// <summary>
		/// A category without child categories yields its own pipe-separated product list. One with
		/// children yields the products collected from its descendants. A missing id makes
		/// GetCategiriaPorId return null, and the property access then throws
		/// NullReferenceException.
		/// </summary>
		public static string GetTodosProductosPorCategoria(long categoriaId)
		{
			var categoria = GetCategiriaPorId(categoriaId);

			return string.IsNullOrEmpty(categoria.CategoriasCadena) ? categoria.ProductosCadena : GetProductosIdPorCategoria(categoria.CategoriasCadena, 1);
		}

		public static int GetIdMaximoCategoriasPrincipales()
		{
			return MaximaCategoriaId;
		}

		/// <summary>
		/// Same lookup as GetCategiriaPorId but with a nullable id. categoryId.Value throws
		/// InvalidOperationException when null is passed.
		/// </summary>
		public static CategoryController GetCatergoriaPorId(long? categoryId)
		{
			CategoryController merchier = null;
			var database = databaseManager.GetLocalDataBase();

			var query =
				QueryBuilder
					.Select(SelectResult.All())
					.From(DataSource.Database(database))
					.Where(Expression.Property("id").EqualTo(Expression.Long(categoryId.Value)));
			var result = query.Execute().AllResults();
			if (result.Count > 0)
			{
				var dictionary = result[0].GetDictionary(nombreDB);
				if (dictionary != null)
				{
					merchier = MapearMerchierToCategoria(dictionary);
				}
			}

			return merchier;
		}

		#region Privadas
		/// <summary>
		/// Recursive walk down the category tree. A category that has children contributes only its
		/// descendants' products and never its own ProductosCadena. Segments are joined with " | ".
		/// nivel rises by one at each level and does not limit the depth, so a cycle in the
		/// category links never ends.
		/// </summary>
		private static string GetProductosIdPorCategoria(string categoriasCadena, int nivel)
		{
			var categorias = GetCategoriaPorCategoria(categoriasCadena);
			string productosId = string.Empty;

			categorias.ForEach(categoria =>
			{
				if (categoria.Activo)
				{
					if (!string.IsNullOrEmpty(categoria.CategoriasCadena))
					{
						// The separator is added only when text is already present, so leaves with
						// "1|2" and "3" give "1|2 | 3". A child subtree that returns an empty
						// string after text exists still adds " | " on its own.
						productosId += string.IsNullOrEmpty(productosId) ? GetProductosIdPorCategoria(categoria.CategoriasCadena, nivel + 1) : " | " + GetProductosIdPorCategoria(categoria.CategoriasCadena, nivel + 1);
					}
					else
					{
						if (!string.IsNullOrEmpty(categoria.ProductosCadena))
						{
							// A leaf with neither child categories nor products adds nothing, not
							// even a separator.
							productosId += string.IsNullOrEmpty(productosId) ? categoria.ProductosCadena : " | " + categoria.ProductosCadena;
						}
					}

				}

			});


			return productosId;

		}

		/// <summary>
		/// The image file name is c_&lt;id&gt;.jpg for ids shorter than 5 digits and &lt;id&gt;.jpg
		/// otherwise. The "99" prefix is dropped when the id starts with it, so 99123 becomes
		/// "123.jpg", 999013 "9013.jpg" and 512 becomes "c_512.jpg".
		/// </summary>
		private static CategoryController MapearMerchierToCategoria(DictionaryObject dictionary)
		{
			var id = dictionary.GetLong("id");
			// The short-id form is built first and overwritten just below when the id's text has
			// five or more characters. A negative id's minus sign counts toward that length.
			var image = Remote.Instance.ImagesAccess + "app/c_" + (id.ToString().StartsWith("99") ? id.ToString().Substring(2) : id.ToString()) + ".jpg"; ;
			if (id.ToString().Length >= 5)
			{
				image = Remote.Instance.ImagesAccess + "app/" + (id.ToString().StartsWith("99") ? id.ToString().Substring(2) : id.ToString()) + ".jpg";
			}
			// The tick count makes the URL change with the time of each mapping, so reading the
			// same document at different moments gives different ImageUrl values.
			image = image + "?nocache=" + DateTime.Now.Ticks;

			// Id and CategoryId both take the document id here, while SaveLocal in the SQLite part
			// sets CategoryId to a parent's Id. Child lists use a non-empty string value first and
			// fall back to a positive number. Stored as 1101 it becomes "1101", stored as
			// "1101|1102" it stays unchanged, and a missing or zero value becomes empty. Orden
			// reads 0 and Activo reads false when their properties are missing.
			var merchier = new CategoryController
			{
				Id = id,
				CategoryId = id,
				Nombre = dictionary.GetString("displayName"),
				ImageUrl = image,
				CategoriasCadena = !string.IsNullOrEmpty(dictionary.GetString("fixedChildCategories")) ? dictionary.GetString("fixedChildCategories") : dictionary.GetLong("fixedChildCategories") > 0 ? dictionary.GetLong("fixedChildCategories").ToString() : string.Empty,
				ProductosCadena = !string.IsNullOrEmpty(dictionary.GetString("fixedChildProducts")) ? dictionary.GetString("fixedChildProducts") : dictionary.GetLong("fixedChildProducts") > 0 ? dictionary.GetLong("fixedChildProducts").ToString() : string.Empty,
				Orden = dictionary.GetInt("order"),
				Activo = dictionary.GetBoolean("active")
			};

			return merchier;
		}

		/// <summary>
		/// Maps the full document into a Merchier. A missing date gives DateTime.MinValue; an
		/// unparseable one throws.
		/// </summary>
		private static Merchier SetMerchier(Result result)
		{
			var dictionary = result.GetDictionary(nombreDB);
			if (dictionary != null)
			{


				var item = new Merchier
				{
					Id = dictionary.GetLong("id").ToString(),
					AuxiliaryMedia = dictionary.GetString("auxiliaryMedia"),
					CategoryInfos = dictionary.GetString("categoryInfos"),
					CategoryItemType = dictionary.GetString("categoryItemType"),
					ChildCategories = dictionary.GetString("childCategories"),
					ChildCategoryGroup = dictionary.GetString("childCategoryGroup"),
					ChildProductGroup = dictionary.GetString("childProductGroup"),
					ChildProducts = dictionary.GetString("childProducts"),
					ComputedCatalogs = dictionary.GetString("computedCatalogs"),
					CreationDate = Convert.ToDateTime(dictionary.GetString("creationDate")),
					DefaultParentCategory = dictionary.GetString("defaultParentCategory"),
					Description = dictionary.GetString("description"),
					DisplayName = dictionary.GetString("displayName"),
					DynamicChildCategories = dictionary.GetString("dynamicChildCategories"),
					DynamicChildProducts = dictionary.GetString("dynamicChildProducts"),
					DynamicRelatedCategories = dictionary.GetString("dynamicRelatedCategories"),
					EndDate = Convert.ToDateTime(dictionary.GetString("endDate")),
					FixedParentCategories = dictionary.GetString("fixedParentCategories"),
					FixedChildCategories = dictionary.GetString("fixedChildCategories"),
					FixedChildProducts = dictionary.GetString("fixedChildProducts"),
					ItemAcl = dictionary.GetString("itemAcl"),
					Keywords = dictionary.GetString("keywords"),
					LargeImage = dictionary.GetString("largeImage"),
					LongDescription = dictionary.GetString("longDescription"),
					OnlineSiteIds = dictionary.GetString("onlineSiteIds"),
					ParentCatalogs = dictionary.GetString("parentCatalogs"),
					ParentCategoriesForCatalog = dictionary.GetString("parentCategoriesForCatalog"),
					ParentCategory = dictionary.GetString("parentCategory"),
					ParentCategoryForCatalog = dictionary.GetString("parentCategoryForCatalog"),
					RelatedCategories = dictionary.GetString("relatedCategories"),
					RelatedCategoryGroup = dictionary.GetString("relatedCategoryGroup"),
					SiteGroupIds = dictionary.GetString("siteGroupIds"),
					SiteIds = dictionary.GetString("siteIds"),
					SmallImage = dictionary.GetString("smallImage"),
					StartDate = Convert.ToDateTime(dictionary.GetString("startDate")),
					SubCatalogs = dictionary.GetString("subCatalogs"),
					Template = dictionary.GetString("template"),
					ThumbnailImage = dictionary.GetString("thumbnailImage"),
					Type = dictionary.GetString("type"),
					Version = dictionary.GetString("version"),
					AncestorCategories = dictionary.GetString("ancestorCategories"),
					AncestorCategoryIds = dictionary.GetString("ancestorCategoryIds"),
				};
				return item;
			}
			else
			{
				return null;
			}
		}
		#endregion
	}

}
