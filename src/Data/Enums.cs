/*
 * Enumerations shared across the app for request outcomes, order, payment and shipping choices,
 * membership levels, notifications, sort order and dialog answers. Members without explicit
 * numbers count from zero in declaration order, so reordering them changes their numeric values.
 * SistemaOperativoEnum, TipoNotificacionEnum and TipoFuncionalidadEnum start at 1.
 */
namespace Garrino.Mobile.Data
{
    public enum RequestStatusEnum { Success, Warning, Error, Empty, Fail, OK, DATA_ERROR }

    public enum ApiEnum { ApiSincronizador, ApiFirewall, APIGatewayCompleta, APIGateway }

    public enum EstatusSincronizadorEnum { Pendiente, Sincronizado, Desconexion }

    public enum SistemaOperativoEnum { Android = 1, iOS = 2 }

    public enum TipoNotificacionEnum { Informacion = 1, URL = 2, OrdenEstatus = 3 }

    public enum TipoSaldoFavorEnum { Abono, Cargo }

    public enum MembershipLevelEnum { Default, Silver, Gold, Platinum, Diamond, Family }

    public enum ShippingMethodEnum { AddressShipping, StorePickUp }

    public enum PaymentMethodEnum { Card, Store, StoreCredit, Cash }

    public enum OrderStatusEnum { Received, Processing, Shipped, Delivered }

    public enum OrderMethodEnum { App }

    public enum OrdenOrderByEnum { MasReciente, MenosReciente }

    public enum TipoFuncionalidadEnum { OrderViewing = 1, NotificationHistory = 2 }

    public enum RespuestaDialogoConfirmacionEnum { Aceptar, Cancelar }
}
