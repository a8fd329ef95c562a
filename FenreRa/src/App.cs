/*
 * Keeps one credentials handler for the process and routes the AppLocale property's reads and
 * writes through it.
 */
using System;
using Android.App;
using FenreRa.dataproxy;

namespace FenreRa
{
	[Application(Debuggable = false)]
	public class App : Application
	{
		private CredentialsHandlerAndroid _credentialsHandler;

		public App(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) 
		{
		}
			
		public override void OnCreate()
		{
			base.OnCreate();
			// Created only in OnCreate, so AppLocale must not be used before OnCreate runs.
			_credentialsHandler = new CredentialsHandlerAndroid(this);
		}

		public string AppLocale
		{
			get 
			{
				return _credentialsHandler.GetLanguage();
			}
			set
			{
				_credentialsHandler.SetLanguage(value);
			}
		}
	}
}
