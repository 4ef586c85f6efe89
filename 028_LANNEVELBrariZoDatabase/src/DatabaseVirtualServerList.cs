/*
 * Stores virtual server definitions in the Servers table and reads them back. Add, Update and
 * Delete each open their own BrariZoTransaction, run SQL with positional "?" markers and commit,
 * so each change is applied on its own. The virtual path and allowed newsgroups are not read from
 * the server object directly but computed through CoreService.Current.VirtualServerCache.
 * Enumeration streams rows ordered by name, building one VirtualServer per row and keeping the
 * query open until iteration ends. Delete also clears the server's ServerGroups links.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Represents a database implementation of a virtual server list.
	/// </summary>
	internal class DatabaseVirtualServerList : MarshalByRefObject, IVirtualServerList
	{
		#region IVirtualServerList Members

		/// <summary>
		/// Adds a virtual server definition to the list.
		/// </summary>
		/// <param name="server">The virtual server definition to add.</param>
		public void Add(VirtualServer server)
		{
			// The new ID is written onto the server object before the insert transaction opens, so
			// the object carries it even if the insert later fails.
			server.ID = DatabaseFunctions.Current.GetNextID();

			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("Servers.ID", server.ID);
			ParameterSettings paramServerName = DatabaseFunctions.CreateParam("Servers.Name", server.Name);
			// Path and newsgroups come from the cache's view of the server rather than its own
			// properties; Update makes the same calls, so both methods write these columns the
			// same way.
			ParameterSettings paramServerURL = DatabaseFunctions.CreateParam("Servers.VirtualPath", CoreService.Current.VirtualServerCache.GetVirtualPath(server));
			ParameterSettings paramServerNewsgroups = DatabaseFunctions.CreateParam("Servers.Newsgroups", CoreService.Current.VirtualServerCache.GetAllowedNewsgroups(server));
			ParameterSettings paramServerTimeZoneName = DatabaseFunctions.CreateParam("Servers.TimeZoneName", server.TimeZoneName);

			using (BrariZoTransaction t = new BrariZoTransaction())
			{
				// The markers are positional, so the array order must match the column list
				// exactly.
				t.ExecuteNonQuery("INSERT INTO Servers (ID, Name, VirtualPath, Newsgroups, TimeZoneName) VALUES (?, ?, ?, ?, ?)", new ParameterSettings[] { paramServerID, paramServerName, paramServerURL, paramServerNewsgroups, paramServerTimeZoneName });
				t.Commit();
			}
		}

		/// <summary>
		/// Deletes a virtual server definition from the list.
		/// </summary>
		/// <param name="server">The virtual server definition to delete.</param>
		public void Delete(VirtualServer server)
		{
			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("Servers.ID", server.ID);

			using (BrariZoTransaction t = new BrariZoTransaction())
			{
				// ServerGroups rows pointing at this server are removed before the server row
				// itself, and both deletes commit together.
				t.ExecuteNonQuery("DELETE FROM ServerGroups WHERE ServerID = ?", new ParameterSettings[] { paramServerID });
				t.ExecuteNonQuery("DELETE FROM Servers WHERE ID = ?", new ParameterSettings[] { paramServerID });
				t.Commit();
			}
		}

		/// <summary>
		/// Updates a virtual server definition in the list.
		/// </summary>
		/// <param name="server">The virtual server definition to update.</param>
		public void Update(VirtualServer server)
		{
			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("Servers.ID", server.ID);
			ParameterSettings paramServerName = DatabaseFunctions.CreateParam("Servers.Name", server.Name);
			ParameterSettings paramServerURL = DatabaseFunctions.CreateParam("Servers.VirtualPath", CoreService.Current.VirtualServerCache.GetVirtualPath(server));
			ParameterSettings paramServerNewsgroups = DatabaseFunctions.CreateParam("Servers.Newsgroups", CoreService.Current.VirtualServerCache.GetAllowedNewsgroups(server));
			ParameterSettings paramServerTimeZoneName = DatabaseFunctions.CreateParam("Servers.TimeZoneName", server.TimeZoneName);

			using (BrariZoTransaction t = new BrariZoTransaction())
			{
				// ID goes last because it fills the WHERE marker, which follows the four SET
				// markers.
				t.ExecuteNonQuery("UPDATE Servers SET Name = ?, VirtualPath = ?, Newsgroups = ?, TimeZoneName = ? WHERE ID = ?", new ParameterSettings[] { paramServerName, paramServerURL, paramServerNewsgroups, paramServerTimeZoneName, paramServerID });
				t.Commit();
			}
		}

		#endregion

		#region IEnumerable<VirtualServer> Members

		/// <summary>
		/// Gets an enumeration of virtual servers.
		/// </summary>
		/// <returns>An enumerator for use with iteration.</returns>
		public IEnumerator<VirtualServer> GetEnumerator()
		{
			// Because this is an iterator, the transaction and reader stay open between yields and
			// close only when the loop ends or the enumerator is disposed.
			using (BrariZoTransaction t = new BrariZoTransaction(true))
			{
				IDataReader results = t.ExecuteQuery("SELECT ID, Name, VirtualPath, Newsgroups, TimeZoneName FROM Servers ORDER BY Name", null);
				try
				{
					while (results.Read())
					{
						int iServerID = results.GetInt32(0);
						string sName = results.GetString(1);
						object oVirtualPath = results.GetValue(2);
						object oNewsgroups = results.GetValue(3);
						object oTimeZoneName = results.GetValue(4);

						// The three optional columns stay null unless a value came back; present
						// values are trimmed, so "news  " becomes "news".
						string sVirtualPath = null, sNewsgroups = null, sTimeZoneName = null;
						if (oVirtualPath != null)
							sVirtualPath = ((string)oVirtualPath).Trim();
						if (oNewsgroups != null)
							sNewsgroups = ((string)oNewsgroups).Trim();
						if (oTimeZoneName != null)
							sTimeZoneName = ((string)oTimeZoneName).Trim();

						VirtualServer server = new VirtualServer(iServerID, sName.Trim(), sVirtualPath, sNewsgroups, sTimeZoneName);

						yield return server;
					}
				}
				finally
				{
					// This runs both on normal completion and when the enumerator is disposed
					// early, closing the reader before the transaction's using block ends.
					t.CloseResults(results);
				}
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// The non-generic enumerator reuses the generic one, so both follow the same query path.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs the necessary cleanup work. Currently has no effect.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}
}
