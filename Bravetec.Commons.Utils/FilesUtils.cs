using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Bravetec.Commons.Utils
{
	/// <summary>
	/// Classe utilitaire pour les fichiers.
	/// </summary>
	public class FilesUtils
	{
		/// <summary>
		/// Effectue une copie de l'ensemble des fichiers contenus dans un répertoire.
		/// </summary>
		/// <param name="sourceDirName">Le répertoire source</param>
		/// <param name="destDirName">Le répertoire de destination</param>
		/// <param name="copySubDirs">Inclure les fichiers contenus dans les sous-répertoires</param>
		/// <param name="overwrite">Forcer l'écrasement des fichiers de destination</param>
		public static void DirectoryCopy (string sourceDirName, string destDirName, bool copySubDirs, bool overwrite)
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo (sourceDirName);

			if (!dir.Exists) {
				throw new DirectoryNotFoundException (
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// Subfolders are listed before the destination is created, so copying a folder into a
			// subfolder of itself does not pick up the new destination on this level.
			DirectoryInfo[] dirs = dir.GetDirectories ();
			// If the destination directory doesn't exist, create it.
			if (!Directory.Exists (destDirName)) {
				Directory.CreateDirectory (destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles ();
			String destFile;
			foreach (FileInfo file in files) {
				destFile = Path.Combine (destDirName, file.Name);

				// When overwrite is false, existing destination files are skipped rather than
				// letting CopyTo throw IOException.
				if (overwrite || !File.Exists (destFile)) {
					file.CopyTo (destFile, overwrite);
				}
			}

			// If copying subdirectories, copy them and their contents to new location.
			string temppath;
			if (copySubDirs) {
				foreach (DirectoryInfo subdir in dirs) {
					temppath = Path.Combine (destDirName, subdir.Name);
					// Recursion passes copySubDirs and overwrite unchanged, so the whole tree is
					// copied with the same rules.
					DirectoryCopy (subdir.FullName, temppath, copySubDirs, overwrite);
				}
			}
		}

		/// <summary>
		/// Calcule la somme de contrôle MD5 pour un fichier.
		/// </summary>
		/// <param name="filePath">Le chemin vers le fichier source.</param>
		/// <returns>La somme de contrôle MD5 (128 bits) sous forme d'héxadécimal.</returns>
		public static string GetMd5Checksum (string filePath)
		{
			// FileMode.Open throws FileNotFoundException if the file is missing; the finally block
			// closes the stream even when hashing fails. The file is only read, and may be open
			// for writing elsewhere.
			FileStream sourceStream = new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			try {
				MD5 md5Provider = new MD5CryptoServiceProvider ();
				byte[] hash = md5Provider.ComputeHash (sourceStream);

				StringBuilder sb = new StringBuilder ();
				for (int i = 0; i < hash.Length; i++) {
					sb.Append (hash [i].ToString ("x2"));
				}

				// Each byte gives two digits, so the 16-byte MD5 hash yields 32 uppercase hex
				// characters, e.g. byte 0x0a becomes "0A".
				return sb.ToString ().ToUpper ();
			} finally {
				sourceStream.Close ();
			}
		}
	}
}
