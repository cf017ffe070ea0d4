/*
 * Carries the result of a login: profile, session, user session controller and two token strings.
 */
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Models;

namespace Garrino.Mobile.Entidades
{
    public class LoginResponse
    {
        public Perfil Perfil { get; set; }

        public Sesion Sesion { get; set; }

        public UserSessionController Usuario { get; set; }

        public string AOT { get; set; }

        public string Bearer { get; set; }

        
    }

    
}
