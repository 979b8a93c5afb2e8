/*
 * Uploads local files to the remote server in one of two modes chosen by UploadFiles: a list of
 * individual files, or a FileSet whose folder structure is copied. GetUploadList builds the items
 * and fills _totalUploadSize. The chosen upload loop then sends each item, and in FileSet mode the
 * remote folders are created first. Every completed file adds to _totalBytesUploaded and
 * _filesUploaded. OnProgressChanged combines those totals with the current file's progress into a
 * throttled progress message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;
using RentaRel.FTPS;
using RentaRel.FTPS.Events;
using SBSimpleFTPS;
using RentaRel.Collections.Tree;
using RentaRel.FTPS.Extensions;
using RentaRel.FTPS.Utilities;

namespace RentaRel.FTPS.Actions
{
  /// <summary>
  /// Holds per-run counters in instance fields that OnExecute resets, that the upload loops update,
  /// and that the progress handler reads.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
	internal sealed class FTPSUploadFilesAction : FtpsBaseAction
	{
		#region Protected members

		#region Get Plugin Properties
		/// <summary>
		/// Gets a value to specify if you want to upload files via FileList or via FileSet.
		/// You will set value true if you want to upload listed files in FileList. Otherwise
		/// you will set it to false if you want to upload large set of files via FileSet.
		/// </summary>
		/// <value><c>true</c> if upload files; otherwise, <c>false</c>.</value>
		private bool UploadFiles
		{
      get {return (bool) GetProperty(PropertyUploadFiles); }
		}
		
		/// <summary>
		/// Gets the file set. FileSet may contain large set of files
		/// that you want to upload.
		/// </summary>
		/// <value>The file set.</value>
		private string FileSet
		{
      get { return ExpandProperty(PropertyFileSet); }
		}
		
		/// <summary>
		/// Gets a value to indicate if you want to stop uploading of remaining
		/// files if failure occurs.
		/// </summary>
		/// <value><c>true</c> if you want to continue to upload remaining
		/// files if failure occurs; otherwise, <c>false</c>. </value>
		private bool IgnoreFailures
		{
      get { return (bool) GetProperty(PropertyIgnoreFailures); }
		}
		
		/// <summary>
		/// Gets a value which flags if action is going to fail if no file is uploaded.
		/// </summary>
		/// <value><c>true</c> if action will fail if no file uploads; otherwise, <c>false</c>.</value>
		private bool FailIfNoUploads
		{
      get { return (bool) GetProperty(PropertyFailIfNoUploads); }
		}
		#endregion
		
		#endregion
		
		#region Implement abstract properties & methods

		public override string ActionName {get {return "FTPS Upload Files";}}
		
		public override bool OnExecute(FTPSObject connectionObject)
		{
			// The counters are reset first so totals from a previous execution of the same
			// instance do not leak into this run.
			_filesUploaded = 0;
			_totalUploadSize = 0;
			_totalBytesUploaded = 0;
			_lastProgressEvent = DateTime.Now;
			_uploadStart = DateTime.Now;
			
			// GetUploadList must run before the first progress message because it is what sets
			// _totalUploadSize.
			var uploadList = GetUploadList();
      SizeItem size = new SizeItem(_totalUploadSize);

      Context.SendProgressMessage(string.Format(ProgressFormatString, 0, "B", 0, "B", size.Size, size.UnitAsString), 0);

			if ( UploadFiles )
			{
				if ( !UploadFileList(connectionObject, uploadList) )
					return false;
			}
			else
			{
				if ( !UploadFileSet(connectionObject, uploadList) )
					return false;
			}
			
			// With IgnoreFailures on, every file can fail and the loops still return true. This
			// check then turns "nothing uploaded" into a failure when FailIfNoUploads is set.
			if ( FailIfNoUploads && _filesUploaded == 0 )
			{
				SendMessage("No files were uploaded", MessageType.Error);
				return false;
			}

			
			SendMessage("Upload files completed successfully", MessageType.Success);
			return true;
		}
		
		public override void OnValidate(ICustomActionValidateContext validationContext)
		{
			string fileList = GetString(PropertyFileList);
			string fileSet = GetString(PropertyFileSet);

			// Only the property that matches the selected mode is required. The other may be
			// empty.
			if ( UploadFiles )
			{
				if ( string.IsNullOrEmpty( fileList ) )
				{
					SendValidationError("Upload Files", "No files specified to upload.");
					return ;
				}
			}
			else if ( string.IsNullOrEmpty(fileSet) )
			{
				SendValidationError("Upload FileSet", "No FileSet specified to upload.");
				return ;
			}
		}
			
		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);


			#region limit the progress response
			
			// Progress events arriving within half a second of the last reported one are dropped
			// to limit message traffic. _lastProgressEvent is updated only when a message is
			// actually sent.
			var now = DateTime.Now;
			var span = now - _lastProgressEvent;
			if ( span.TotalSeconds < 0.5 )
				return;
			
			#endregion


			// if we have uploaded some files, need to show the progress of all files including the
			// one currently being uploaded.
			var current = e.Current + _totalBytesUploaded;

			// Both guards prevent division by zero and meaningless percentages before any bytes
			// have moved or when the total is unknown.
			if ( current <= 0 )
				return ;
			
			if ( _totalUploadSize <= 0 )
				return ;
			
			var elapsed = DateTime.Now - _uploadStart;
			
			// The speed is an average in bytes per second since _uploadStart, not an instantaneous
			// rate. For example 5,000,000 bytes after 10 seconds gives 500,000.
			var speed = (current / elapsed.TotalSeconds);

	    // The percentage covers all files, for example 250 of 1000 bytes gives 25. Rounding is
	    // away from zero, so 2.5 becomes 3.
	    var percent = Convert.ToInt32(Math.Round((current / (double) _totalUploadSize * 100), MidpointRounding.AwayFromZero));

      var speedItem = new SpeedItem(speed);
      var currentSize = new SizeItem(current);
      var expectedSize = new SizeItem(_totalUploadSize);

      string message = string.Format(ProgressFormatString, speedItem.Speed, speedItem.UnitAsString, currentSize.Size, currentSize.UnitAsString, expectedSize.Size, expectedSize.UnitAsString);
      Context.SendProgressMessage(message, percent);

      _lastProgressEvent = DateTime.Now;
		}
		#endregion

		#region Private Methods

		#region Private Structures
		/// <summary>
		/// One file to upload. FullRelativePath is empty in file-list mode and relative to the
		/// FileSet base directory in FileSet mode.
		/// </summary>
		private struct UploadItem
		{
			public string FullPath;
			public string FullRelativePath;
			public string Name;
			public long Size;
			
			public string RemoteRelativePath
			{
				get { return FullRelativePath.Replace('\\','/'); }
			}

			public string RemoteFolder
			{
				// Removes the separator plus file name and converts backslashes. A relative path
				// of "\sub\a.txt" with name "a.txt" becomes "/sub" where the separator is '\'. An
				// empty relative path gives an empty folder.
				get { return FullRelativePath.Replace(Path.DirectorySeparatorChar + Name, string.Empty).Replace('\\','/'); }
			}

			public UploadItem(string filename, string name, string relativePath, long filesize) : this()
			{
				FullPath = filename;
				FullRelativePath = relativePath;
				Name = name;
				Size = filesize;
			}
		}
		#endregion

		
		/// <summary>
		/// In file-list mode the total size is summed per accepted file. In FileSet mode it comes
		/// from the FileSet's own total instead.
		/// </summary>
		private List<UploadItem> GetUploadList()
		{
			var uploadList = new List<UploadItem>();
			
			if ( UploadFiles )
			{
				var fileList = Properties.get_PropertyAsStrings(PropertyFileList);
				if ( fileList == null )
					return uploadList;
				
				for ( var i = 0; i < fileList.Count; i++ )
				{
          var filePath = ExpandExpression(fileList[i]);
					filePath = filePath.Trim();

					if ( string.IsNullOrEmpty( filePath ) )
						continue;

          string filename;
          // Each entry may be "localPath|remoteName". Only when there are exactly two parts is the
          // second used as the remote name. Otherwise the local file name is kept.
          var list = filePath.Split('|');
					if ( list.Length == 0 )
						continue;
					
					filename = list[0];
					var remoteFilename = Path.GetFileName(filename);
					
					// Directories are skipped without a message, while missing files produce a
					// warning.
					if ( Directory.Exists(filename) )
					{
            // we are not going support uploading directories yet.
            // the recommendation is to use a fileset.
						continue;
					}
					if ( !File.Exists(filename) )
					{
						SendMessage(string.Format("File '[{0}]' does not exist.", filePath), MessageType.Warning);
						continue;
					}

					
					var fileSize = (new FileInfo(filename)).Length;
					if ( list.Length == 2 )
					{
						remoteFilename = list[1];
					}
					
					uploadList.Add((new UploadItem(filename, remoteFilename, string.Empty, fileSize)));
					_totalUploadSize += fileSize;
				}
			}
			else
			{
				var fileset = GetFileSet(FileSet);
				if ( fileset == null )
					return uploadList ;
				
				
				var baseDir = fileset.ExpandedBaseDirectory;
				
				for ( var i = 0; i < fileset.Count; i++ )
				{
					string filename = fileset[i];
					string name = Path.GetFileName(filename);
					// The relative path is the full path with the base directory text removed. For
					// example base "C:\data" and file "C:\data\sub\a.txt" give "\sub\a.txt".
					string relativePath = filename.Replace(baseDir, string.Empty);

          // Directory entries and files that no longer exist are left out of the list, but the
          // total on the next step still comes from the whole FileSet.
          if (!Directory.Exists(filename) && File.Exists(filename))
          {
            var fileSize = new FileInfo(filename).Length;
            uploadList.Add((new UploadItem(filename, name, relativePath, fileSize)));
          }
				}
				
				_totalUploadSize = (long) fileset.GetTotalSize();
			}
			
			// user could be uploading directories, so we could be trying to create nested directories.
			// the list is ordered by relative path length, longest first.
			return uploadList.OrderByDescending(o => o.FullRelativePath.Length).ToList();
		}
		
		/// <summary>
		/// Uploads each item to its Name, which is relative to the connection's current remote
		/// directory. The method returns false on a user stop or on the first failure when failures
		/// are not ignored.
		/// </summary>
		private bool UploadFileList(FTPSObject connectionObject, List<UploadItem> uploadList)
		{
			SendMessage("Uploading files...", MessageType.Info);
			foreach ( var item in uploadList )
			{
				if ( string.IsNullOrEmpty(item.FullPath) )
					continue;
				
				if ( ActionStoppedByUser )
					return false;
				
				SendMessage(string.Format("Uploading '{0}'...", item.FullPath), MessageType.Info);
				
				try
				{
					// The byte and file counters are updated only after UploadFile returns, so a
					// failed file never counts as uploaded.
					connectionObject.UploadFile(item.FullPath, item.Name);
					_totalBytesUploaded += item.Size;
					_filesUploaded += 1;
				}
				catch (EElFTPSUnacceptedReplyError)
				{
					if (IgnoreFailures)
					{
						SendMessage(string.Format("Failed to upload file '{0}'. {1}", item.FullPath, connectionObject.GetLastReply()), MessageType.Warning);
						// Subtracting a skipped file's size keeps the overall percentage able to
						// reach 100 when some files fail.
						_totalUploadSize -= item.Size;
					}
					else
					{
						SendMessage(string.Format("Failed to upload file '{0}'. {1}", item.FullPath, connectionObject.GetLastReply()), MessageType.Error);
						return false;
					}
				}
				catch (Exception exception)
				{
					if (IgnoreFailures)
					{
							SendMessage(string.Format("Failed to upload '{0}'. {1}", item.FullPath, exception.Message), MessageType.Warning);
							_totalUploadSize -= item.Size;
					}
					else
					{
							SendMessage(string.Format("Failed to upload '{0}'. {1}", item.FullPath, exception.Message), MessageType.Error);
							return false;
					}
				}
			}
			
			return true;
		}

    /// <summary>
    /// Uploads with the remote folder structure mirrored under the current remote directory. All
    /// needed subfolders are created before the first file is sent.
    /// </summary>
    bool UploadFileSet(FTPSObject connectionObject, List<UploadItem> uploadList)
    {
    
      // The trailing '/' lets relative paths be appended directly. For example "/home" becomes
      // "/home/".
      var remoteDir = connectionObject.GetCurrentDirectory();
      remoteDir = remoteDir.PathEnsureEndsWith('/'.ToString());
        // create sub-directories
        if (!CreateSubDirectories(connectionObject, remoteDir, uploadList))
        {
          return false;
        }

      SendMessage("Uploading files...", MessageType.Info);
      foreach (var item in uploadList)
      {

        if (ActionStoppedByUser)
          return false;

        // The leading '/' is stripped to avoid a double slash. "/sub/a.txt" under "/home/" gives
        // "/home/sub/a.txt".
        var relativePath = item.RemoteRelativePath.PathEnsureDoesNotStartWith('/'.ToString());
        var remote = remoteDir + relativePath;
        
        SendMessage("Uploading ["  + item.FullPath + "] to [" + remote + "]");

        try
        {
          connectionObject.UploadFile(item.FullPath, remote);
          _totalBytesUploaded += item.Size;
          _filesUploaded += 1;
        }
          
        catch (SBSimpleFTPS.EElFTPSUnacceptedReplyError)
        {
          if (IgnoreFailures)
          {
            SendMessage(string.Format("Failed to upload file '{0}'. {1}", item.FullPath, connectionObject.GetLastReply()), MessageType.Warning);
            _totalUploadSize -= item.Size;
          }
          else
          {
            SendMessage(string.Format("Failed to upload file '{0}'. {1}", item.FullPath, connectionObject.GetLastReply()), MessageType.Error);
            return false;
          }
        }
        catch (Exception ex)
        {
          if (IgnoreFailures)
          {
            SendMessage(string.Format("Failed to upload '{0}'. {1}", item.FullPath, ex.Message), MessageType.Warning);
            _totalUploadSize -= item.Size;
          }
          else
          {
            SendMessage(string.Format("Failed to upload '{0}'. {1}", item.FullPath, ex.Message), MessageType.Error);
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Collects the distinct non-empty remote folders, builds a tree rooted at the current
    /// directory, and walks it creating each folder from its parent. It finishes by changing back
    /// to the starting directory so the later relative uploads resolve correctly.
    /// </summary>
    bool CreateSubDirectories(FTPSObject connectionObject, string currentDir, List<UploadItem> uploadList)
    {
      var remoteFolders = new List<string>();

      SendMessage("Building directory tree", MessageType.Info);
        foreach (UploadItem item in uploadList)
        {
            // Only distinct folders are added, so a folder shared by many files is created once.
            if (!string.IsNullOrEmpty(item.RemoteFolder) && !remoteFolders.Contains(item.RemoteFolder)) 
						{
              if (DetailedLogging)
              {
                SendMessage("Addding directory : " + item.RemoteFolder, MessageType.Info);
              }
              remoteFolders.Add(item.RemoteFolder);
            }
        }

      if (ActionStoppedByUser)
      {
        return false;
      }

      // If removing the trailing '/' leaves nothing, as for the remote root, "/" is used as the
      // root.
      currentDir = currentDir.RemoveTrailingPathDelimeter('/');
      if (string.IsNullOrEmpty(currentDir))
        currentDir = "/";

      var treeroot = new TreeNode<string>(currentDir);
      foreach (string folder in remoteFolders)
      {
        treeroot.AddPath(folder);
      }

      SendMessage("Creating remote directories...", MessageType.Info);
    
      // Children stay enabled for every node, so nested folders are reached after their parents
      // exist.
      treeroot.Accept((TreeNode<string> node, out bool visitChildren) =>
          {
            visitChildren = true;
            if (node.IsRoot())
              return true;
            var currNode = node.Parent;
            try
            {
              // The parent node's path is used to change into the parent before creating, so each
              // CreateDirectory call takes just the single folder name.
              string parentPath = currNode.NodePath('/');
              if (string.IsNullOrEmpty(parentPath))
                parentPath = "/";

              string currPath = parentPath.Equals("/") ? "/" + node.Data : parentPath + "/" + node.Data;
              connectionObject.ChangeDirectory(parentPath);

              if (DetailedLogging)
              {
                SendMessage("Creating remote directory : " + currPath, MessageType.Info);
              }
              if (!string.IsNullOrEmpty(node.Data))
              {
                connectionObject.CreateDirectory(node.Data);
              }
            }
            catch (EElFTPSUnacceptedReplyError Exp)
            {
              // Supplementary code 550 is tolerated. Any other rejected reply is rethrown out of
              // the visitor and out of this method.
              if (Exp.SupplErrorCode != 550)
              {
                throw;
              }
              //Directory already exists
            }
            if (ActionStoppedByUser)
              return false;
            return true;
          });
      

      // The visitor leaves the connection in whichever directory it visited last, so it is reset
      // here before the uploads build their paths from currentDir.
      connectionObject.ChangeDirectory(currentDir);
      return true;
    }


		#endregion
		
	}
}
