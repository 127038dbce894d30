// Stands in for SQL Server Compact (System.Data.SqlServerCe): its exception and error list. Every
// SQLite error reaches the caller as a SqlCeException, as DataLayer catches only that.
using System;
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// A database or replication error, with its one SqlCeError.
	/// </summary>
	public class SqlCeException : DbException
	{
		private readonly SqlCeErrorCollection errors;

		internal SqlCeException(string message, int nativeError, Exception inner = null)
			: base(message, inner)
		{
			HResult = unchecked((int)0x80004005);
			errors = new SqlCeErrorCollection(new SqlCeError(message, nativeError, HResult));
		}

		/// <summary>
		/// The errors behind this exception.
		/// </summary>
		public SqlCeErrorCollection Errors
		{
			get { return errors; }
		}

		/// <summary>
		/// The native error number of the first error (the SQLite result code for SQLite errors).
		/// </summary>
		public int NativeError
		{
			get { return errors.First.NativeError; }
		}

		/// <summary>
		/// Runs work against SQLite and turns any failure into a SqlCeException.
		/// </summary>
		internal static T Run<T>(Func<T> work)
		{
			try
			{
				return work();
			}
			catch (Exception e) when (!(e is SqlCeException))
			{
				SqliteException se = e as SqliteException;
				throw new SqlCeException(e.Message, se == null ? 0 : (int)se.ErrorCode, e);
			}
		}
	}

	/// <summary>
	/// One error of a SqlCeException.
	/// </summary>
	public class SqlCeError
	{
		internal SqlCeError(string message, int nativeError, int hResult)
		{
			Message = message;
			NativeError = nativeError;
			HResult = hResult;
		}

		/// <summary>The HRESULT of the error.</summary>
		public int HResult { get; private set; }
		/// <summary>The error text.</summary>
		public string Message { get; private set; }
		/// <summary>The native error number.</summary>
		public int NativeError { get; private set; }
		/// <summary>The component that raised the error.</summary>
		public string Source { get { return "SQL Server Compact stand-in (SQLite)"; } }
		/// <summary>Numeric parameters of the error (none here).</summary>
		public int[] NumericErrorParameters { get { return new int[3]; } }
		/// <summary>Text parameters of the error (none here).</summary>
		public string[] ErrorParameters { get { return new string[3]; } }
	}

	/// <summary>
	/// The errors of a SqlCeException.
	/// </summary>
	public class SqlCeErrorCollection : IEnumerable
	{
		internal readonly SqlCeError First;

		internal SqlCeErrorCollection(SqlCeError error)
		{
			First = error;
		}

		/// <summary>
		/// Enumerates the errors.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new SqlCeError[] { First }.GetEnumerator();
		}
	}
}
