/*
 * Supplies a license object with a fixed, always-usable state: never expired, offline, revoked,
 * evaluation or subscription, always valid, with zero seats and an empty key and e-mail. Text
 * values come from StringTable entries, and operations that would change activation or build an
 * error throw NotSupportedException.
 */
using Eltador.Common;
using Eltador.License;
using Eltador.RendererApi;
using System;
using System.Windows;
using System.Windows.Threading;

namespace App.Tracing
{
	/// <summary>
	/// Class for lump some license behavior that we really don't care about if
	/// there is no license involved
	/// </summary>
	public class LicenseStub : LicenseBase
	{
		public bool IsExpired
		{
			get
			{
				return false;
			}
		}

		public bool IsValid
		{
			get
			{
				return true;
			}
		}

		public LicenseStatus Status
		{
			get
			{
				return LicenseStatus.Nothing;
			}
		}

		public bool IsOffline
		{
			get
			{
				return false;
			}
		}

		public bool IsRevoked
		{
			get
			{
				return false;
			}
		}

		public string ProductKey
		{
			get
			{
				return "";
			}
		}

		public int MaxSeats
		{
			get
			{
				return 0;
			}
		}

		public int UsedSeats
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Licensee, license type and edition name all read the same StringTable entry at offset 1,
		/// so they return identical text.
		/// </summary>
		public string GetLicensee()
		{
			return StringTable.ReadString(1);
		}

		public bool IsEvaluation
		{
			get
			{
				return false;
			}
		}

		public string ContactEmail
		{
			get
			{
				return "";
			}
		}

		public bool IsSubscription
		{
			get
			{
				return false;
			}
		}

		public string GetLicenseType()
		{
			return StringTable.ReadString(1);
		}

		public string GetEditionName()
		{
			return StringTable.ReadString(1);
		}

		/// <summary>
		/// Both accessors are empty, so added handlers are never stored and the event can never be
		/// raised.
		/// </summary>
		public event EventHandler StatusChanged
		{
			add
			{
			}
			remove
			{
			}
		}

		/// <summary>
		/// Callers holding this stub must not call it or the members below, up to CreateError; each
		/// one throws NotSupportedException.
		/// </summary>
		public IDisposable BeginRefresh()
		{
			throw new NotSupportedException();
		}

		public void Activate()
		{
			throw new NotSupportedException();
		}

		public void Deactivate()
		{
			throw new NotSupportedException();
		}

		public string GetActivationCode()
		{
			throw new NotSupportedException();
		}

		public bool TryActivate(string feature, out string reason, bool ignoreLicense = false)
		{
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return StringTable.ReadString(22);
		}

		public Exception CreateError(ReportContext context)
		{
			throw new NotSupportedException();
		}
	}
}
