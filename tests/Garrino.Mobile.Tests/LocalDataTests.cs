using System;
using System.Linq;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Xunit;

namespace Garrino.Mobile.Tests
{
    public class LocalDataTests
    {
        [Fact]
        public void LocalDatabaseOpensWithEveryTable()
        {
            var tables = new[] { typeof(AddressController), typeof(BranchController), typeof(CartController), typeof(CartProductController),
                typeof(CatalogController), typeof(CategoryController), typeof(NotificationController), typeof(OrderController),
                typeof(OrderItemController), typeof(OrderProductController), typeof(OrderTrackController), typeof(ProductController),
                typeof(RegistryKeyController), typeof(UserPreferencesController), typeof(UserSessionController), typeof(SaldoFavorController),
                typeof(PaqueteriaController), typeof(BucketController), typeof(BucketRegistroController) };
            Assert.All(tables, t => Assert.NotEmpty(Local.Instance.GetTableInfo(t.Name)));
        }

        [Fact]
        public void CartLinesAddedLocallyCountUnitsBySizeAndSurviveReload()
        {
            CartController.DeleteAllLocalData();
            var cart = new CartController();
            cart.AddProduct(10, "25", 2, "10-25");
            cart.AddProduct(10, "25", 1, "10-25");
            cart.AddProduct(10, "26", 2, "10-26");

            Assert.Equal(5, cart.TotalProducts);
            Assert.Equal(2, CartProductController.GetAllLocalDataForCart(cart.Id.Value).Count);
            Assert.Equal(5, CartController.GetLocalData().TotalProducts);
        }

        [Fact]
        public void JweMadeByTheAppOpensWithItsKey()
        {
            string token = Remote.Instance.JweEncode(new System.Collections.Generic.Dictionary<string, string> { { "Valor", "ñandú" } });
            Assert.Equal(5, token.Split('.').Length);
            Assert.Equal("{\"Valor\":\"ñandú\"}", Remote.Instance.JweDecode(token));
            Assert.Null(Remote.Instance.JweDecode(token.Substring(0, token.Length - 4) + "AAAA"));
        }

        [Fact]
        public void ValidatorsAcceptGoodAndRejectBadInput()
        {
            Assert.True("ana.lopez@correo.example".IsValidEmail());
            Assert.False("ana.lopez@".IsValidEmail());
            Assert.True("GODE561231GR8".IsValidaRFC());
            Assert.True("GOD561231GR8".IsValidaRFC());
            Assert.False("GODE561331GR8".IsValidaRFC());
            Assert.False("".IsValidaRFC());
            Assert.True("1,234.50".IsValidCurrency());
            Assert.False("12.345".IsValidCurrency());
            Assert.True("0042".IsValidInteger());
            Assert.False("4 2".IsValidInteger());
            Assert.Equal("5512345678", "(55) 1234-5678".GetDigits());
            var ids = " 3| 5||3|7".DivideByPipeList();
            Assert.Equal(new[] { "3", "5", "7" }, ids);
            Assert.Equal("3|5|7", ids.GetStringDivedeByPipeFromList());
        }
    }
}
