/*
 * Mirrors local and remote directory trees through connectionObject.Mirror. It resets its flags,
 * validates, attaches the logger, remembers the current remote directory and changes to
 * RemoteDirectory unless the current one is to be used. It then subscribes to the connection's
 * progress events for the duration of the mirror. ProgressStart records the total, ProgressEnd
 * reports completion, and the overall result decides the final message.
 */
using System;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using SBSimpleFTPS;
using System.Collections.Generic;
using RentaRel.FTPS.Events;
using RentaRel.FTPS.Utilities;
using RentaRel.Collections.Tree;

namespace RentaRel.FTPS.Actions
{
	internal sealed class FtpsMirrorAction : FtpsDifferenceActionBase
	{
		public override string ActionName
		{
			get { return "FTPS Mirror"; }
		}

		public override bool OnExecute(FTPSObject connectionObject)
		{
			_suppressOutput = false;
			this._supportsCRC = false;
			_ifNOOPAndAbortFlagged = false;
			if (!RuntimeValidate())
			{
				return false;
			}

			string localDir = LocalDirectory;

			// setup logging
			Logger.LoggingOptions = GetLoggingOptions();
			connectionObject.Logger = Logger;
			bool result;

			try
			{
				// The options are read before any directory change, while the connection is still
				// in its starting directory.
				List<FTPMirrorOption> fileOptionList = GetMirrorOptions(connectionObject);

				// we want to restore our original remote dir
				_originalRemoteDir = connectionObject.GetCurrentDirectory();

				// set current directory if required
				if (UseCurrentRemoteDir == false)
				{
					connectionObject.ChangeDirectory(RemoteDirectory);
				}

				connectionObject.ProgressChanged += OnProgressChanged;
				connectionObject.ProgressStart += ProgressStart;
				connectionObject.ProgressEnd += ProgressEnd;

				_totalTransferSize = 0;
				_totalTransferCompleted = 0;
				_lastProgressMessageSentAtTime = DateTime.MinValue;
				_lastProgressMessageSentAtProgress = -1;

				try
				{
					// define the variables to be used
					_remoteBaseDir = connectionObject.GetCurrentDirectory();
					_excludeList = GenerateExcludeList();
					FTPSObject.MirrorParams parameters = new FTPSObject.MirrorParams(
						MirrorOperation,
						localDir,
						_remoteBaseDir,
						fileOptionList,
						// set up our delegate for the recursion function
						new OnContinueRecursion<FTPItem>(CheckNOOPAndAbort),
						// set up our delegate for the exclude process
						new ExcludeCallback(ExcludeItem),
						// do we check for time skew
						SkipCheckSkewTime);

					// execute mirror operation
					result = connectionObject.Mirror(parameters);

					// restore our remote directory
					connectionObject.ChangeDirectory(_originalRemoteDir);

				}
				finally
				{
					// Unsubscribing in finally ensures the handlers do not stay attached to the
					// connection after this action returns or throws.
					connectionObject.ProgressChanged -= OnProgressChanged;
					connectionObject.ProgressStart -= ProgressStart;
					connectionObject.ProgressEnd -= ProgressEnd;
				
				}
				// display the results
				if (result)
				{
					SendMessage("FTP Mirror completed successfully", MessageType.Success);
				}
				else
				{
					SendMessage("FTP Mirror failed.", MessageType.Error);
				}
			}
			catch (Exception ex)
			{
				SendMessage("FTP Mirror failed. " + ex.Message, MessageType.Error);
				SendMessage(ex.StackTrace, MessageType.Error);
				return false;
			}

			return result;
		}

		private void ProgressEnd(object sender, ProgressChangedEventArgs e)
		{
			// Reports total over total, which is 100, or 0 when the total is 0.
			int progress = CalcProgress(_totalTransferSize, _totalTransferSize);
			UpdateProgress(progress);
		}

		private void ProgressStart(object sender, ProgressChangedEventArgs e)
		{
			_totalTransferSize = e.Total;
			int progress = CalcProgress(e.Current, _totalTransferSize);
			UpdateProgress(progress);
		}

		/// <summary>
		/// A current value of 0 returns 0 without dividing. 250 of 1000 gives 25, and the int cast
		/// truncates, so 99.9 becomes 99.
		/// </summary>
		private int CalcProgress(long current, long total)
		{
			double result = 0;
			if (current != 0)
			{
				result =(double) current / total * 100;
			}
			return (int)result;
		}

		/// <summary>
		/// Any exception from the host is swallowed so that a failed progress report cannot abort
		/// the mirror.
		/// </summary>
		private void UpdateProgress(int progress)
		{
			try
			{
				Context.SendProgressMessage("", progress);
			}
			catch
			{
			}
		}

	}
}
