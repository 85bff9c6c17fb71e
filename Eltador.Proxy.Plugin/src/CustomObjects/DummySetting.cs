/*
 * Keeps one value in memory behind the settings interface. SerializedValue and ActiveValue share a
 * single field with change notification, and locking or resetting to a default is not supported.
 */
using System;
using System.Windows;
using Eltador.EltadorSettings;
using Eltador.Gui;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class DummySetting<T> : ObservableObject, ICurrentSingleSetting<T>
	{
		private T _activeValue;
		public T SerializedValue { get => ActiveValue; set => ActiveValue = value; }

		public T ActiveValue
		{
			get => _activeValue;
			set => SetProperty(ref _activeValue, value);
		}

		public bool IsLocked { get => false; set => throw new NotSupportedException(); }

		public bool CanSetToDefault => false;

		public bool SetToDefault() => false;
	}
}
