/*
 * Wraps one EDSDK security-card device as a process-wide singleton. ConnectApplet runs the connect
 * sequence: check the device count, create the device reference, connect, read the card serial,
 * select the OSK applet or fall back to DVK verification, authenticate, and then derive XMCID and
 * CardStatus. The other operations lock the instance, call the SDK with m_deviceRef and pass the
 * status to ErrorChecker, which drops the connection on connection errors. CheckDeviceConnection
 * re-tests the link and raises deviceConnectStateChanged when ValidConnection differs from the
 * last reported value. The progress callbacks forward percentages to events whose handlers can
 * cancel.
 */
using System;
using WeldaVia;

namespace WeldaVia
{
	/// <summary>
	/// Singleton
	/// </summary>
	internal sealed class EDSSecCardDevice
	{
		/// <summary>
		/// Created once; the explicit static constructor below removes beforefieldinit, so this
		/// runs on first access to the type.
		/// </summary>
		public static readonly EDSSecCardDevice Instance = new EDSSecCardDevice();
		/// <summary>
		/// Invalid is 0, so it is also the default before any connect; ConnectApplet sets it first
		/// and raises it only after successful authentication.
		/// </summary>
		public enum EnumCardStatus : uint
		{
			kEnumCardStatus_Invalid = 0,					// 無効なカード
			kEnumCardStatus_CanVerify,						// 検認のみ可能（ファームアプレット）
			kEnumCardStatus_CanVerifyAndDecrypto,			// 検認と復号が可能な状態（業務アプレット）
			kEnumCardStatus_NoActivatedOSCard,				// アクティベートされていない操作認証カード
		}
		///////////////////////////////////////////////////////////////////
		// イベント
		// 接続状態が変わった時に起きるイベント
		public event EventHandler					deviceConnectStateChanged;
		// 検認有効証明書処理のイベント
		public event DllCallBackEventHandler		currentVerifyProgressCallBack;
		// 復号処理のイベント
		public event DllCallBackEventHandler		currentDecryptoProgressCallBack;
		//
		///////////////////////////////////////////////////////////////////
		private IntPtr      m_Context = IntPtr.Zero;
		// デバイス参照ポインタ
		private IntPtr      m_deviceRef = IntPtr.Zero;
		/// <summary>
		/// Updated only when EdsSecGetCardInfo succeeds; a failed read keeps the previous card's
		/// serial.
		/// </summary>
		private uint        m_cardSerial;

		/// <summary>
		/// Status of the last connect step that ran, 0 meaning success; it is returned while
		/// connected and decides whether the quick reconnect path may be taken.
		/// </summary>
		private uint        m_connectAppletStatus;
		/// <summary>
		/// Set only after authentication succeeds and reset to Unknown whenever ValidConnection
		/// becomes false.
		/// </summary>
		private EDSDK.EdsSecAppletType m_appletType;

		/// <summary>
		/// Held in fields so the delegate objects stay reachable as long as the singleton lives,
		/// for the whole time native code may call them.
		/// </summary>
		private EDSDKOriginal.EdsProgressCallback      verifyProgressCallback;
		private EDSDKOriginal.EdsProgressCallback      decryptoProgressCallback;

		/// <summary>
		/// 0 means no XMC ID was read; for the OSK applet this chooses NoActivatedOSCard over
		/// CanVerifyAndDecrypto.
		/// </summary>
		private uint        m_XMCID;
		/// <summary>
		/// Last connection state reported to listeners; CheckDeviceConnection compares it with
		/// m_validConnection.
		/// </summary>
		private bool		m_validConnectionPre;
		private bool		m_validConnection;

		private EnumCardStatus m_cardStatus;

		public uint CardSerial
		{
			//--------------------------------------------------------------------
			// 選択シリアル番号
			//--------------------------------------------------------------------
			get {
				return m_cardSerial;
			}
		}
		public EDSDK.EdsSecAppletType AppletType
		{
			//--------------------------------------------------------------------
			// 接続アプレット
			//--------------------------------------------------------------------
			get
			{
				return m_appletType;
			}
		}
		public uint XMCID
		{
			//--------------------------------------------------------------------
			// 選択中XMCID
			//--------------------------------------------------------------------
			get {
				return m_XMCID;
			}
		}
		public bool ValidConnection
		{
			//--------------------------------------------------------------------
			//  カードとの接続状態プロパティ
			//--------------------------------------------------------------------
			get 
			{
				return m_validConnection;
			}
			set
			{
				// The prior state is kept so CheckDeviceConnection can detect a change and raise
				// deviceConnectStateChanged. Only a real change overwrites it, so setting the same
				// value again does not hide a change that has not been reported yet.
				if ( m_validConnection != value )
					m_validConnectionPre	= m_validConnection;
				m_validConnection	= value;
				// Only the applet type is cleared here; DisconnectApplet clears the card status
				// and XMCID separately.
				if ( !m_validConnection )
				{
					m_appletType		= EDSDK.EdsSecAppletType.kEdsSecAppletType_Unknown;
				}
			}
		}

		public EnumCardStatus CardStatus
		{
			//--------------------------------------------------------------------
			// カードの機能状態
			//--------------------------------------------------------------------
			get {
				return	m_cardStatus;
			}
		}


		static EDSSecCardDevice()
		{
		}
		/// <summary>
		/// The callback delegates are created once here and passed to every later progress
		/// registration.
		/// </summary>
		private EDSSecCardDevice()
		{
			verifyProgressCallback    = new EDSDKOriginal.EdsProgressCallback(VerifyProgressFunc);
			decryptoProgressCallback  = new EDSDKOriginal.EdsProgressCallback(DecryptoProgressFunc);
		}

		~EDSSecCardDevice()
		{
		}

		/// <summary>
		/// Called by the SDK with a percentage. With no subscriber processing continues; if the
		/// handler returns false, outCancel is set and 5 is returned instead of 0. With several
		/// subscribers, C# uses only the last handler's return value.
		/// </summary>
		private uint VerifyProgressFunc(uint inPercent, IntPtr inContext, ref bool outCancel)
		{
			//--------------------------------------------------------------------
			// 検認プログレスデリゲートの生成
			//
			//--------------------------------------------------------------------
			DllCallBackArgs args = new DllCallBackArgs( inPercent );
			bool ret = true;
			if ( currentVerifyProgressCallBack != null )
			{
				ret = currentVerifyProgressCallBack( this, args );
			}
			if( false == ret )
			{
				//キャンセルの処理
				outCancel = true;
				return 5;
			}
			return 0;
		}
		
		/// <summary>
		/// Same contract as VerifyProgressFunc, but it forwards to the decryption event.
		/// </summary>
		private uint DecryptoProgressFunc(uint inPercent, IntPtr inContext, ref bool outCancel)
		{
			//--------------------------------------------------------------------
			// 復号プログレスデリゲートの生成
			//
			//--------------------------------------------------------------------
			DllCallBackArgs args = new DllCallBackArgs( inPercent );
			bool ret = true;
			if ( currentDecryptoProgressCallBack != null )
			{
				ret = currentDecryptoProgressCallBack( this, args );
			}
			if( false == ret )
			{
				//キャンセルの処理
				outCancel = true;
				return 5;
			}
			return 0;
		}
		


		public uint ConnectApplet()
		{
			lock (this)
			{
				//--------------------------------------------------------------------
				// 操作認証カードアプレットへの接続
				//--------------------------------------------------------------------

				if ( ValidConnection )
				{	// 既に接続ずみ
					return	m_connectAppletStatus;
				}
				// After a full connect that succeeded, a device that still answers is marked
				// connected without reselecting an applet. m_appletType, m_cardStatus and m_XMCID
				// keep their current values. After a failed one, the whole sequence runs again.
				if ( m_connectAppletStatus == 0 && EDSDK.EDSDK.EdsSecConnectionCheck( m_deviceRef ) == 0 )
				{	// 実際に繋がっている
					ValidConnection	= true;
					return	m_connectAppletStatus;
				}
				// Status is set to Invalid before the sequence, so any failing step returns with
				// the card marked Invalid.
				EDSDK.EdsSecAppletType validApplet	= EDSDK.EdsSecAppletType.kEdsSecAppletType_Unknown;
				m_cardStatus = EnumCardStatus.kEnumCardStatus_Invalid;
				// デバイスのカウント
				uint deviceCount;
				// Only this call's status is checked; a failure returns before any device
				// reference is created.
				m_connectAppletStatus = EDSDK.EDSDK.EdsSecGetDeviceCount( out deviceCount );
				if ( m_connectAppletStatus != 0 )
				{
					return	m_connectAppletStatus;
				}
				//----
				// デバイス参照の取得
				if ( m_deviceRef == IntPtr.Zero )
				{
					// The reference for device index 0 is created once and reused by later
					// reconnects until DisconnectApplet releases it and zeroes it.
					m_connectAppletStatus = EDSDK.EDSDK.EdsSecCreateDevice( 0, out m_deviceRef );
				}

				//----
				// カードへの接続
				if ( m_connectAppletStatus == 0 )
				{
					m_connectAppletStatus = EDSDK.EDSDK.EdsSecConnect( m_deviceRef );
				}

				EDSDK.EdsSecCardInfo cardInfo;
				if ( m_connectAppletStatus == 0 )
				{
					m_connectAppletStatus = EDSDK.EDSDK.EdsSecGetCardInfo( m_deviceRef, out cardInfo );
					if ( m_connectAppletStatus == 0 )
					{
						m_cardSerial = cardInfo.cardSerialNumber;
					}
				}

				//----
				// OSK用アプレット選択
				if ( m_connectAppletStatus == 0 )
				{
					// OSK
					m_connectAppletStatus = EDSDK.EDSDK.EdsSecSelectApplet(m_deviceRef, EDSDK.EdsSecAppletType.kEdsSecAppletType_OSKApplet);
					// The OSK applet is tried first and the DVK verification applet only if that
					// selection fails; if both fail, the DVK selection status is returned without
					// authentication.
					if ( m_connectAppletStatus == 0 )
					{
						validApplet	= EDSDK.EdsSecAppletType.kEdsSecAppletType_OSKApplet;
					}
					else
					{
						// 予備アプレット
						m_connectAppletStatus = EDSDK.EDSDK.EdsSecSelectApplet(m_deviceRef, EDSDK.EdsSecAppletType.kEdsSecAppletType_DVKVerification);
						if ( m_connectAppletStatus == 0 )
						{
							validApplet	= EDSDK.EdsSecAppletType.kEdsSecAppletType_DVKVerification;
						}
						else
						{
							// 操作認証カード以外 または利用可能アプレット無し
							return m_connectAppletStatus;
						}
					} 
				}
				//----
				// 認証
				if ( m_connectAppletStatus == 0 )
				{
					byte [] idm_kTest8bytes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
					byte [] idm8bytes       = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

					// The authentication buffer is chosen by the selected applet, and 8 is passed
					// as the length of each 8-byte array.
					switch ( validApplet )
					{
						case EDSDK.EdsSecAppletType.kEdsSecAppletType_DVKVerification:
							m_connectAppletStatus = EDSDK.EDSDK.EdsSecAuthentication( m_deviceRef, idm_kTest8bytes, 8 );
							break;
						case EDSDK.EdsSecAppletType.kEdsSecAppletType_OSKApplet:
							m_connectAppletStatus = EDSDK.EDSDK.EdsSecAuthentication( m_deviceRef, idm8bytes, 8 );
							break;
						default:
							m_connectAppletStatus = 1;
							break;
					}
				}
				if ( m_connectAppletStatus == 0 )
				{
					// Going through the property records the prior state, so the next
					// CheckDeviceConnection reports this change.
					ValidConnection = true;
					m_appletType				= validApplet;

					//XMCの選択
					EDSDK.EdsSecXMCInfo xmcInfo;
					// Cleared first so a DVK card always ends with 0; for OSK it is read from XMC
					// index 0, the same index BackupXMC uses.
					m_XMCID = 0;
					if ( validApplet == EDSDK.EdsSecAppletType.kEdsSecAppletType_OSKApplet )
					{
						// 業務アプレット
						EDSDK.EDSDK.EdsSecGetXMCInfo( m_deviceRef, 0, out xmcInfo );
						m_XMCID		= xmcInfo.XMCID;
					}
					// カードの機能状態
					switch ( validApplet )
					{
						case EDSDK.EdsSecAppletType.kEdsSecAppletType_DVKVerification:	// 検認のみ
							m_cardStatus	= EnumCardStatus.kEnumCardStatus_CanVerify;
							break;
						case EDSDK.EdsSecAppletType.kEdsSecAppletType_OSKApplet:			// 検認/復号
							// XMC ID が割り当たっているか
							if ( m_XMCID != 0 )
							{
								m_cardStatus	= EnumCardStatus.kEnumCardStatus_CanVerifyAndDecrypto;
							}
							else
							{
								m_cardStatus	= EnumCardStatus.kEnumCardStatus_NoActivatedOSCard;
							}
							break;
						default:
							break;
					}

				}
				return	m_connectAppletStatus;

			}
		}//ConnectApplet()

	
		/// <summary>
		/// Returns 0 in every case. It disconnects, releases and zeroes the device reference, and
		/// clears the connection, status and XMCID, so the next ConnectApplet has no cached
		/// connection to return.
		/// </summary>
		public uint DisconnectApplet()
		{
			lock (this)
			{
				//--------------------------------------------------------------------
				// カードアプレットから切断する
				//--------------------------------------------------------------------

				EDSDK.EDSDK.EdsSecDisconnect(m_deviceRef);

				// デバイス参照をキャンセル
				if ( m_deviceRef != IntPtr.Zero)
				{
					EDSDK.EDSDK.EdsSecReleaseDevice( m_deviceRef );
				}
				m_deviceRef = IntPtr.Zero;

				ValidConnection = false;
				m_cardStatus = EnumCardStatus.kEnumCardStatus_Invalid;
				m_XMCID		= 0;
				return 0;
			}
		}//DisconnectApplet()

	
		/// <summary>
		/// ConnectApplet alone returns the cached status while ValidConnection is true, so the
		/// explicit EdsSecConnectionCheck is what notices a lost card. Example: connected, card
		/// removed, the check fails, DisconnectApplet sets the state to false while the previous
		/// state is true, one event fires, and the previous state becomes false.
		/// </summary>
		public uint CheckDeviceConnection()
		{
			//--------------------------------------------------------------------
			// カードアプレットとの接続状態チェック
			//--------------------------------------------------------------------
			uint error = 0;
			error = ConnectApplet();
			if ( error == 0 )
			{	// 取り敢えず繋がってる
				error = EDSDK.EDSDK.EdsSecConnectionCheck( m_deviceRef );
				if ( error != 0 )
				{	// 実際は繋がってない
					DisconnectApplet();
				}
			}

			// Listeners run while this lock is held; Monitor locks are reentrant, so a handler may
			// call back into this instance on the same thread.
			lock (this)
			{
				//--------------------------------------------------------------------
				// リスナにデバイス接続状態に変化があったことを通知する
				//--------------------------------------------------------------------
				if( m_validConnectionPre != m_validConnection )
				{
					//接続状態が前回と異なった
					m_validConnectionPre = m_validConnection;
					if (this.deviceConnectStateChanged != null)
					{
						deviceConnectStateChanged(this, EventArgs.Empty);
					}
				}
			}

			return error;
		}

		/// <summary>
		/// Runs after the caller has released its lock; DisconnectApplet takes the lock again on
		/// its own.
		/// </summary>
		private void ErrorChecker( uint  err)
		{
			//--------------------------------------------------------------------
			// エラーの判定とカードアプレット切断処理
			//--------------------------------------------------------------------
			if ( MyErrorMessage.IsConnectionError( err ) )
			{
				DisconnectApplet();	//接続を切断する
			}
		}
		//--------------------------------------------------------------------
		// カード内画像の検認
		//--------------------------------------------------------------------
		public uint VerifyImage( IntPtr inSrcStream, out uint outResult, out EDSDK.EdsSecVerifyResultDesc outResultDesc )
		{
			uint error;
			lock (this)
			{
				// Registers the verify progress callback on the source stream before verifying;
				// the status returned and checked is the one from EdsSecVerifyImage.
				error = EDSDKOriginal.EdsSetProgressCallback( inSrcStream, verifyProgressCallback, EDSDKOriginal.EdsProgressOption.Periodically, IntPtr.Zero);
				error = EDSDK.EDSDK.EdsSecVerifyImage(m_deviceRef,inSrcStream, out outResult, out outResultDesc);
			}
			ErrorChecker(error);
			return error;
		}

		//--------------------------------------------------------------------
		// ログイン
		//--------------------------------------------------------------------
		public uint UserLogin( string inUserName, string inPassWord )
		{
			uint	retryCount;
			uint	error;
			lock (this)
			{
				// The user name and password go straight to the SDK; only the status is returned
				// to the caller.
				error = EDSDK.EDSDK.EdsSecUserLogin( m_deviceRef, inUserName, inPassWord, out retryCount );
			}
			ErrorChecker(error);
			return error;
		}

		//--------------------------------------------------------------------
		// ログアウト
		//--------------------------------------------------------------------
		public uint UserLogout()
		{
			uint	error;
			lock (this)
			{
				error = EDSDK.EDSDK.EdsSecUserLogout( m_deviceRef );
			}
			ErrorChecker(error);
			return error;
		}
		//--------------------------------------------------------------------
		// パスワード変更
		//--------------------------------------------------------------------
		public uint ChangeUserPW( string inUserName, string inOldPW, string inNewPW )
		{
			uint	error;
			lock (this)
			{
				error = EDSDK.EDSDK.EdsSecChangeRegisteredUserPassWord( m_deviceRef, inUserName, inOldPW, inNewPW );
			}
			ErrorChecker(error);
			return error;
		}
		//--------------------------------------------------------------------
		// 復号
		//--------------------------------------------------------------------
		public uint Decription( IntPtr inSrcStream, EDSDK.EdsSecObject inTargetObject, IntPtr inTargetStream )
		{
			uint	error;
			uint	imgInfo;
			lock (this)
			{
				// Same pattern as VerifyImage, but with the decryption progress callback.
				error = EDSDKOriginal.EdsSetProgressCallback( inSrcStream, decryptoProgressCallback, EDSDKOriginal.EdsProgressOption.Periodically, IntPtr.Zero);
				error = EDSDK.EDSDK.EdsSecDecription( m_deviceRef, inSrcStream, inTargetObject, inTargetStream, out imgInfo );
			}
			ErrorChecker(error);
			return error;
		}

		//--------------------------------------------------------------------
		// カード情報取得
		//--------------------------------------------------------------------
		public uint GetAppletInfo( out EDSDK.EdsSecAppletInfo  outAppletInfo )
		{
			uint	error;
			lock (this)
			{
				// Reads through the current device reference, so a caller should connect first, as
				// CardInfoForm does.
				error = EDSDK.EDSDK.EdsSecGetAppletInfo( m_deviceRef, out outAppletInfo );
			}
			ErrorChecker(error);
			return error;
		}

		//--------------------------------------------------------------------
		// 業務データのバックアップ
		//--------------------------------------------------------------------
		public uint BackupXMC( string passWord, IntPtr inTargetStream )
		{
			uint	error;
			lock (this)
			{
				// Backs up XMC index 0 to the target stream using the given password.
				error = EDSDK.EDSDK.EdsSecBackupLogicalXMC( m_deviceRef, 0, passWord, inTargetStream );
			}
			ErrorChecker(error);
			return error;
		}
	}
}
