/*
 * Fills a read-only card information dialog from the shared EDSSecCardDevice singleton. On Load it
 * runs ConnectApplet and then reads the applet info; if that read fails it shows the SDK error and
 * closes before any field is filled. Otherwise the serial passed to the constructor is shown as
 * ten zero-padded digits (12345 becomes "0000012345"), and the applet ID and version go into one
 * list row. The function list is then filled from CardStatus.
 */
using System;
using System.Windows.Forms;
using WeldaVia.Strings;

namespace WeldaVia
{
	public partial class CardInfoForm : System.Windows.Forms.Form
	{
		EDSSecCardDevice m_cardDevice;
		uint             m_cardSerial;

		/// <summary>
		/// The serial comes from the caller, not from the device, so the text box shows whatever
		/// value the opener passed.
		/// </summary>
		public CardInfoForm( uint inCardSerial )
		{
			m_cardDevice = EDSSecCardDevice.Instance;

			//
			// Windows Form Designer supported
			//
			InitializeComponent();
			m_cardSerial = inCardSerial;
			
		}
		
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void CardInfoForm_Load(object sender, System.EventArgs e)
		{
			m_cardDevice.ConnectApplet();
			EDSDK.EdsSecAppletInfo  appletInfo;
			uint error = m_cardDevice.GetAppletInfo( out appletInfo );
			if ( error != 0 )
			{
				// エラーメッセージを表示
				MyErrorMessage.ShowSDKErrorMessage( error );
				this.Close();
				return;
			}

			// 端末No.設定
			textCardSerial.Text = String.Format( "{0:D10}", m_cardSerial );

			// アプレットID表示
			String [] items = new String[2];
			{
				String idString = "";
				foreach( byte idByte in appletInfo.appletID )
				{
					// Each byte becomes two uppercase hex digits with no separator, so bytes 0x0A,
					// 0xFF give "0AFF"; an empty ID gives an empty cell.
					idString += String.Format( "{0:X2}", idByte );
				}
				items[0] = idString;
			}
			// バージョン番号
			items[1] = String.Format( "{0:X8}", appletInfo.appletVersion );
			{
				// The row holds the ID and the version, which is eight hex digits, so 0x1 shows as
				// "00000001".
				ListViewItem idVerData = new ListViewItem( items );
				listAppletIDVersion.Items.Add( idVerData );
				// Verification is listed for three statuses, and decryption is added only for
				// CanVerifyAndDecrypto; an Invalid status leaves the function list empty.
				if ( m_cardDevice.CardStatus == EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerify
					|| m_cardDevice.CardStatus == EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_NoActivatedOSCard
					|| m_cardDevice.CardStatus == EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerifyAndDecrypto )
				{
					// 検認機能
					String funcString = LocalizeString.String_VerificationFunc;
					ListViewItem funcdata = new ListViewItem( funcString );
					listAppletFunction.Items.Add( funcdata );

					// 検認/復号対応カードであれば復号機能を表示
					if ( m_cardDevice.CardStatus == EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerifyAndDecrypto )
					{
						// 復号機能
						funcString = LocalizeString.String_DecryptoFunc;
						funcdata = new ListViewItem( funcString );
						listAppletFunction.Items.Add( funcdata );
					}
				}
			}
		}

		private void listAppletIDVersion_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
