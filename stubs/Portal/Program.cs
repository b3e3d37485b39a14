// Stand-in for the eRODS portal, a server that cannot be had here. It hosts IERODSService over
// basicHttpBinding on http://localhost:PORT/eRODS with Mono's System.ServiceModel, checks each call's
// user name and password (HTTP Basic) against its users file, keeps the ELD output files it is
// started with and those submitted, and serves updates from an update folder. Its database (ELD
// lookups, HOS rules, places, registered ELDs) is the one the SQL Server stand-in serves at the
// address of ELD_ConnectionString in Portal.exe.config.
//   mono Portal.exe <port> <users file> <files folder> [<update folder>]
// The users file has a line per user: user name,password,id,badge number,first name,last name.
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Portal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono Portal.exe <port> <users file> <files folder> [<update folder>]");
                Environment.Exit(2);
            }
            var key = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eRODS.pfx"), "", X509KeyStorageFlags.Exportable);
            var service = new PortalService(args[1], args[2], args.Length > 3 ? args[3] : null, key);
            var host = new ServiceHost(service, new Uri($"http://localhost:{args[0]}/eRODS"));
            // basicHttpBinding's elements: SOAP 1.1 text over HTTP.
            var binding = new CustomBinding(new LineBreakPreservingEncodingBindingElement(),
                new HttpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });
            host.AddServiceEndpoint(typeof(IERODSService), binding, "");
            host.Open();
            Console.WriteLine($"eRODS portal stand-in listening on http://localhost:{args[0]}/eRODS");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
