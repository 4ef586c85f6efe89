using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Represents a database implementation of a newsgroup list, corresponding with a
	/// particular virtual server.
	/// </summary>
	/// <remarks>
	/// This list uses dynamic database lookups, and does not retain state between calls. To
	/// get the desired performance from it, you must cache each list it returns. It is
	/// however stateless, so it can be used on any server in a server cluster.
	/// </remarks>
	internal class DatabaseVirtualServerNewsgroupList : MarshalByRefObject, INewsgroupList
	{
		int _iServerID;


		/// <summary>
		/// Creates a new database newsgroup list for a given virtual server.
		/// </summary>
		/// <param name="serverID">The database ID of the virtual server.</param>
		public DatabaseVirtualServerNewsgroupList(int serverID)
		{
			_iServerID = serverID;
		}


		#region INewsgroupList Members

		/// <summary>
		/// Adds a groups to this virtual server.
		/// </summary>
		/// <param name="newsgroup">The group to add.</param>
		public void Add(LANNEVEL.BrariZo.Common.Newsgroup newsgroup)
		{
			// The only state is the server ID. Every call goes to the database and nothing is kept
			// between calls.
			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("ServerGroups.ServerID", _iServerID);
			ParameterSettings paramGroupID = DatabaseFunctions.CreateParam("ServerGroups.GroupID", newsgroup.ID);

			using (BrariZoTransaction t = new BrariZoTransaction())
			{
				// Duplicates are not checked here. Inserting a pair that already exists is passed
				// straight to the database.
				t.ExecuteNonQuery("INSERT INTO ServerGroups (ServerID, GroupID) VALUES (?, ?)", new ParameterSettings[] { paramServerID, paramGroupID });
				t.Commit();
			}
		}

		/// <summary>
		/// Deletes a group from this virtual server.
		/// </summary>
		/// <param name="newsgroup">The group to delete.</param>
		public void Delete(Newsgroup newsgroup)
		{
			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("ServerGroups.ServerID", _iServerID);
			ParameterSettings paramGroupID = DatabaseFunctions.CreateParam("ServerGroups.GroupID", newsgroup.ID);

			using (BrariZoTransaction t = new BrariZoTransaction())
			{
				// A pair that is not present affects zero rows, and that is not treated as an
				// error.
				t.ExecuteNonQuery("DELETE FROM ServerGroups WHERE ServerID = ? AND GroupID = ?", new ParameterSettings[] { paramServerID, paramGroupID });
				t.Commit();
			}
		}

		/// <summary>
		/// This method has no effect since no group properties are stored in a
		/// virtual server newsgroup list.
		/// </summary>
		/// <param name="newsgroup">The group to update.</param>
		public void Update(Newsgroup newsgroup)
		{
		}

		#endregion

		#region IEnumerable<Newsgroup> Members

		/// <summary>
		/// Gets an enumerator for the newsgroups on this virtual server.
		/// </summary>
		/// <returns>An enumerator for iteration.</returns>
		public IEnumerator<Newsgroup> GetEnumerator()
		{
			// We create a local hashtable of newsgroups indexed by their ID.
			// This will help us match the IDs we get back from the database
			// with actual group objects.

			Dictionary<int, Newsgroup> groups = new Dictionary<int, Newsgroup>();
			// The lookup table is rebuilt from the newsgroup cache on every enumeration.
			// Dictionary.Add throws if the cache holds two groups with the same ID.
			foreach (Newsgroup group in CoreService.Current.NewsgroupCache)
			{
				groups.Add(group.ID, group);
			}

			// First we perform the database lookup needed to figure out the
			// full list of group IDs associated with this virtual server.

			ParameterSettings paramServerID = DatabaseFunctions.CreateParam("ServerGroups.ServerID", _iServerID);

			// The using block wraps the yield, so the transaction stays open until the loop
			// finishes or the enumerator is disposed.
			using (BrariZoTransaction t = new BrariZoTransaction(true))
			{
				IDataReader reader = t.ExecuteQuery("SELECT Groups.ID FROM Groups, ServerGroups WHERE Groups.ID = ServerGroups.GroupID AND ServerGroups.ServerID = ?", new ParameterSettings[] { paramServerID });
				try
				{
					while (reader.Read())
					{
						// Get the ID, lookup the corresponding group, and return it

						int iGroupID = reader.GetInt32(0);
						// This throws KeyNotFoundException when the database links a group that
						// the newsgroup cache does not hold.
						Newsgroup newsgroup = groups[iGroupID];

						// The caller's loop body runs while the reader and transaction are still
						// open. ExecuteQuery requires that no other database calls are made during
						// this iteration.
						yield return newsgroup;
					}
				}
				finally
				{
					// CloseResults disposes the reader wrapper, which also disposes its command.
					t.CloseResults(reader);
				}
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Gets an enumerator for this list.
		/// </summary>
		/// <returns>An enumerator.</returns>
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
