/*
 * Deletes articles older than the age limits set by expiry rules, either on a repeating schedule
 * or on demand. Start registers DoExpire with the scheduler at a fixed period and Shutdown
 * unregisters it, both guarded by the stored task handle so repeated calls do nothing extra.
 * DoExpire picks a limit for each newsgroup, deletes that group's old articles from storage,
 * refreshes newsgroup statistics and tells every virtual server which message IDs went.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Mail;

using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Expiry
{
	// this is a non remotable class
	
	internal class Expiry
	{
		/// <summary>
		/// Held by reference, so rules added to or removed from this collection are seen on the
		/// next run.
		/// </summary>
		private ExpiryRuleCollection _oExpiryRules;
		private TimeSpan _tsPeriod;

		/// <summary>
		/// Task handle from the scheduler; null means no schedule is registered.
		/// </summary>
		private object _oThread = null;

		public Expiry(ExpiryRuleCollection rules, TimeSpan period)
		{
			_oExpiryRules = rules;
			_tsPeriod = period;
		}

		internal void Start()
		{
			if (_oThread == null)
			{
				_oThread = Scheduler.RegisterTask(new WaitCallback(DoExpire), null, new ConstantPeriodSchedule(_tsPeriod, false));
			}
		}

		internal void Shutdown()
		{
			if (_oThread != null)
			{
				Scheduler.UnregisterTask(_oThread);
				_oThread = null;
			}
		}

		public void ExpireNow()
		{
			// With a schedule registered, the existing task is forced; otherwise a single run is
			// queued on the thread pool.
			if (_oThread != null)
			{
				Scheduler.ForceTask(_oThread);
			}
			else
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoExpire));
			}
		}

		private void DoExpire(object state)
		{
			try
			{
				// No rules means no limit anywhere, so nothing is scanned or logged.
				if (_oExpiryRules.Count == 0)
					return;

				CoreService.Current.LogError("Beginning expire process", System.Diagnostics.EventLogEntryType.Information, FailureTypes.ExpireStart, FailureCategories.ClientError);

				System.DateTime dtStarted = System.DateTime.Now;

				IDictionary<Newsgroup, int> oNewsgroups = new Dictionary<Newsgroup, int>();

				foreach (Newsgroup oNewsgroup in CoreService.Current.VirtualServerCache.MainServer.Newsgroups)
				{
					// int.MaxValue means no rule matched, and such groups are skipped below. The
					// strictest rule wins: with "*" at 30 days and "comp.*" at 7, comp.lang gets
					// 7.
					int iMaxAge = int.MaxValue;

					foreach (ExpiryRule rule in _oExpiryRules)
					{
						if (rule.AppliesTo(oNewsgroup))
						{
							if (rule.MaxAge < iMaxAge)
								iMaxAge = rule.MaxAge;
						}
					}

					oNewsgroups.Add(oNewsgroup, iMaxAge);
				}

				int iDeleted = 0;

				List<string> oMessageIDsToDelete = new List<string>();

				foreach (Newsgroup oNewsgroup in oNewsgroups.Keys)
				{
					int iMaxAge = oNewsgroups[oNewsgroup];

					if (iMaxAge != int.MaxValue)
					{
						System.DateTime dtMaxDate = System.DateTime.UtcNow.Subtract(System.TimeSpan.FromDays(iMaxAge));

						List<string> oMessageIDsToDeleteFromGroup = new List<string>();

            using (INewsgroupStorage oNewsgroupStorage = CoreService.Current.Storage.Open(oNewsgroup))
						{
              using (IOverviewStorage oOverviewStorage = oNewsgroupStorage.OpenOverview())
							{
								// Entries are read from index 1 upward and the loop stops at the
								// first one within the age limit, so only the leading run of old
								// entries is collected; unparsable dates are skipped without
								// stopping.
								foreach (Overview oOverview in oOverviewStorage.GetOverview(1, int.MaxValue))
								{
									try
									{
										LANNEVEL.Common.Net.DateTimeTZ oPosted = new LANNEVEL.Common.Net.DateTimeTZ(Encoding.UTF8.GetString(oOverview.Date));
	
										if (oPosted.UtcDateTime < dtMaxDate)
										{
											// too old!
											oMessageIDsToDeleteFromGroup.Add(Encoding.UTF8.GetString(oOverview.MessageID));                      
										}
										else
										{
											// no more to process
											break;
										}
									}
									catch (System.FormatException)
									{
										// date not in valid format - ignore this one
									}
								}
							}
						}

						// Deletion runs after the group's storage handles are disposed, by message
						// ID through the shared storage.
						foreach (string strMessageID in oMessageIDsToDeleteFromGroup)
						{
							CoreService.Current.Storage.Delete(strMessageID);
						}

						iDeleted += oMessageIDsToDeleteFromGroup.Count;
						oMessageIDsToDelete.AddRange(oMessageIDsToDeleteFromGroup);
					}
				}

				// refresh newsgroup stats
				CoreService.Current.NewsgroupCache.Refresh();

				// Every virtual server hears about every deleted ID, although only the main
				// server's groups were scanned.
				foreach (VirtualServer oServer in CoreService.Current.VirtualServerCache)
				{
					foreach (string strMessageID in oMessageIDsToDelete)
					{
						oServer.Articles.ArticleDeleted(strMessageID);
					}
				}

				CoreService.Current.LogError(string.Format("Finished expire process - deleted {0} articles in {1}", iDeleted, System.DateTime.Now - dtStarted), System.Diagnostics.EventLogEntryType.Information, FailureTypes.ExpireStop, FailureCategories.ClientError);
			}
			catch (Exception ex)
			{
				CoreService.Current.LogUnexpectedError(ex);
			}
		}
	}
}
