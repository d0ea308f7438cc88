// The start: plays the backup program's part for one domain. It dumps the domain's mail users
// with their mailbox content and the domain templates of a repository, and prints them as XML.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using MySqlConnector;
using psa9dumpagent;
using psa9dumpagent.Dumpers;
using psadumpagent;
using psadumpschema;

namespace example
{
    static class Program
    {
        static int Main(string[] args)
        {
            // With no domain argument the program prints usage and exits with 2. An unknown domain
            // exits with 1, and success returns 0.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: example DOMAIN [TEMPLATES_REPOSITORY_ID]");
                return 2;
            }
            // The environment variables override the local default server and the relative "dump"
            // folder.
            string connectionString = Environment.GetEnvironmentVariable("PSA_DB") ?? "Server=127.0.0.1;Port=3307;User ID=root;Database=psa";
            string dumpDir = Environment.GetEnvironmentVariable("PSA_DUMP_DIR") ?? "dump";

            Site domain = null;
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand("SELECT `id`, `name` FROM `domains` WHERE `name` = @name", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", args[0]);
                // The name is passed as a parameter. Only the first matching row is used, and its
                // id is turned into text whatever the column type.
                using (MySqlDataReader reader = command.ExecuteReader())
                    if (reader.Read())
                        domain = new Site { id = reader.GetValue(0).ToString(), name = reader.GetString(1) };
            }
            if (domain == null)
            {
                Console.Error.WriteLine("Domain '{0}' is not in the database", args[0]);
                return 1;
            }

            Psa9DumpAgent agent = new Psa9DumpAgent(new DumpEnv(Console.Error, dumpDir), connectionString);
            Mailsystem mailSystem = new Mailsystem();
            // Begin and End bracket the mail dump so that every mailbox goes into one archive.
            // Without Begin, users that have a mailbox are left out with a warning.
            agent.BeginMailNamesDump(mailSystem, domain);
            // No spamassassin cid is passed, so there is none for users to refer to.
            List<MailUser> mailUsers = new MailDumper(agent, domain).DumpMailUsers(mailSystem, null);
            agent.EndMailNamesDump();
            // Without a second argument the repository id is null.
            Template[] templates = new TemplateDumper(agent).getDomainTemplates(args.Length > 1 ? args[1] : null);

            // Mapping the empty prefix stops XmlSerializer from adding its xsi and xsd namespace
            // declarations to each part.
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add(string.Empty, string.Empty);
            using (XmlWriter writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true }))
            {
                // The three serialized parts are written as siblings under one dump element, so
                // the output is a single XML document.
                writer.WriteStartElement("dump");
                new XmlSerializer(typeof(Mailsystem)).Serialize(writer, mailSystem, noNamespaces);
                new XmlSerializer(typeof(List<MailUser>), new XmlRootAttribute("mailUsers")).Serialize(writer, mailUsers, noNamespaces);
                new XmlSerializer(typeof(Template[]), new XmlRootAttribute("templates")).Serialize(writer, templates, noNamespaces);
                writer.WriteEndElement();
            }
            Console.WriteLine();
            return 0;
        }
    }
}
