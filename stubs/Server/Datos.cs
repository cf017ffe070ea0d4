// Stands in for the maker's servers' storage: the records of data/*.json plus the state kept while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public class Usuario
    {
        public long UserId { get; set; }
        public long ProfileId { get; set; }
        public string CustomerId { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string MembershipNumber { get; set; }
        public string MembershipLevel { get; set; }
        public int DiscountPercentage { get; set; }
        public bool MigratedCustomers { get; set; }
        public long? DefaultStoreId { get; set; }
        public string Fcm { get; set; }
        public string Plataforma { get; set; }
    }

    public class Sesion
    {
        public long SesionId { get; set; }
        public long UsuarioId { get; set; }
        public string Token { get; set; }
    }

    public class Datos
    {
        // Bucket id -> data file and the field that keys its records (as Sincronizador.GetRegistrosBucketRemote numbers them).
        static readonly Dictionary<int, (string Archivo, string Clave)> buckets = new Dictionary<int, (string, string)>
        {
            { 1, ("productos", "Id") }, { 2, ("categorias", "Id") }, { 3, ("catalogos", "CatalogId") }, { 4, ("tiendas", "LocationId") },
            { 5, ("niveles", "Id") }, { 6, ("parametros", "Id") }, { 7, ("paqueterias", "Id") }, { 8, ("productoporcatalogo", "Id") },
        };

        readonly string carpeta;
        readonly Dictionary<string, JToken> tablas = new Dictionary<string, JToken>();
        readonly Dictionary<int, Dictionary<string, int>> versiones = new Dictionary<int, Dictionary<string, int>>();
        long ultimaSesion, ultimoUsuario, ultimoPerfil, ultimaMembresia;

        public object Candado { get; } = new object();
        public List<Usuario> Usuarios { get; }
        public Dictionary<string, Sesion> Sesiones { get; } = new Dictionary<string, Sesion>();
        public List<(int Funcionalidad, DateTime Fecha)> FuncionalidadesUsadas { get; } = new List<(int, DateTime)>();
        public List<(string Correo, DateTime Fecha)> Recuperaciones { get; } = new List<(string, DateTime)>();

        public Datos(string carpeta)
        {
            this.carpeta = carpeta;
            Usuarios = Tabla("usuarios").ToObject<List<Usuario>>();
            ultimoUsuario = Usuarios.Max(u => u.UserId);
            ultimoPerfil = Usuarios.Max(u => u.ProfileId);
            ultimaMembresia = Usuarios.Max(u => long.Parse(u.MembershipNumber));
        }

        public JToken Tabla(string nombre)
        {
            lock (Candado)
            {
                if (!tablas.TryGetValue(nombre, out JToken tabla))
                    tablas[nombre] = tabla = JToken.Parse(File.ReadAllText(Path.Combine(carpeta, nombre + ".json")));
                return tabla;
            }
        }

        public JObject Ajustes => (JObject)Tabla("ajustes");

        public Usuario BuscarUsuario(string cuenta)
        {
            lock (Candado)
                return Usuarios.FirstOrDefault(u => string.Equals(u.Email, cuenta, StringComparison.OrdinalIgnoreCase) || u.MembershipNumber == cuenta || u.Phone == cuenta);
        }

        // A new member starts at the lowest level; ids are never reused, so a deleted account's records stay unreachable.
        public Usuario Registrar(Usuario usuario)
        {
            lock (Candado)
            {
                var nivel = Tabla("niveles").OrderBy(n => (int)n["Min"]).First();
                usuario.UserId = ++ultimoUsuario;
                usuario.ProfileId = ++ultimoPerfil;
                usuario.CustomerId = "C" + usuario.ProfileId;
                usuario.MembershipNumber = (++ultimaMembresia).ToString();
                usuario.MembershipLevel = (string)Ajustes["NivelInicial"];
                usuario.DiscountPercentage = (int)nivel["Percentage"];
                Usuarios.Add(usuario);
                return usuario;
            }
        }

        public void Eliminar(Usuario usuario)
        {
            lock (Candado)
            {
                Usuarios.Remove(usuario);
                foreach (var sesion in Sesiones.Values.Where(s => s.UsuarioId == usuario.UserId).ToList())
                    Sesiones.Remove(sesion.Token);
            }
        }

        public bool HaComprado(Usuario usuario)
        {
            lock (Candado)
                return Tabla("pedidos").Any(p => (long)p["ProfileId"] == usuario.ProfileId);
        }

        public Sesion AbrirSesion(Usuario usuario)
        {
            lock (Candado)
            {
                var sesion = new Sesion { SesionId = ++ultimaSesion, UsuarioId = usuario.UserId, Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)) };
                Sesiones[sesion.Token] = sesion;
                return sesion;
            }
        }

        public Usuario UsuarioDeSesion(string token)
        {
            lock (Candado)
                return token != null && Sesiones.TryGetValue(token, out Sesion sesion) ? Usuarios.FirstOrDefault(u => u.UserId == sesion.UsuarioId) : null;
        }

        public bool ExisteBucket(int bucketId) => buckets.ContainsKey(bucketId);

        // Each record carries the version in which it last changed; at start that is when its file was written.
        Dictionary<string, int> Versiones(int bucketId)
        {
            if (!versiones.TryGetValue(bucketId, out var lista))
            {
                var (archivo, clave) = buckets[bucketId];
                int inicial = Minutos(File.GetLastWriteTime(Path.Combine(carpeta, archivo + ".json")));
                versiones[bucketId] = lista = Tabla(archivo).ToDictionary(r => r[clave].ToString(), r => inicial);
            }
            return lista;
        }

        static int Minutos(DateTime fecha) => (int)(fecha - new DateTime(2024, 1, 1)).TotalMinutes;

        public (int Version, List<string> Cambios) Cambios(int bucketId, int desde)
        {
            lock (Candado)
            {
                var lista = Versiones(bucketId);
                return (lista.Count == 0 ? 0 : lista.Values.Max(), lista.Where(v => v.Value > desde).Select(v => v.Key).ToList());
            }
        }

        public List<JObject> Registros(int bucketId, IEnumerable<string> ids)
        {
            lock (Candado)
            {
                var (archivo, clave) = buckets[bucketId];
                var tabla = Tabla(archivo);
                return ids.Select(id => tabla.FirstOrDefault(r => r[clave].ToString() == id)).Where(r => r != null).Select(r => (JObject)r.DeepClone()).ToList();
            }
        }

        // Changes one record of a bucket as the maker's staff would; the next sync of the bucket brings it.
        public void Modificar(int bucketId, string id, Action<JObject> cambio)
        {
            lock (Candado)
            {
                var (archivo, clave) = buckets[bucketId];
                var lista = Versiones(bucketId);
                cambio((JObject)Tabla(archivo).First(r => r[clave].ToString() == id));
                lista[id] = Math.Max(lista.Values.Max() + 1, Minutos(DateTime.Now));
            }
        }
    }
}
