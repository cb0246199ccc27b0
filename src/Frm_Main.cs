/*
 * Runs as a hidden tray application that receives text commands over UDP on the loopback address
 * and passes them to Cls_UdpRcvCmd. The receive callback runs off the UI thread and only stores
 * the decoded text and sets a flag. The one-second Tmr_UdpCmd tick, on the UI thread, picks them
 * up and dispatches the command. The tray menu offers an update check, version info and exit, and
 * exit closes the socket, which ends the receive loop.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;


namespace VellaLia {
    
    public class Frm_Main : Form {
        // コマンド受信用UDPポート番号
        private const int cnBELLATRA_HRJOINT_UDP_CLIENT_REMORT_PORT_NO = 12031;

        /// <summary>
        /// Shared by the callback and the timer: the callback writes the text and then sets the
        /// flag, and the tick clears the flag and then reads the text; a second datagram that
        /// arrives before the next tick overwrites the first, so only the latest is handled.
        /// </summary>
        private bool bolManRcvCmdRunTmrStartFlag;
        private string strManRcvCmdMsgText = "";
        private UdpClient udpRcvClient;

        private Cls_UdpRcvCmd clsUdpRcvCmd;
        private Cls_UpdatePatch clsUpdPatch;

        private System.ComponentModel.IContainer components;
        internal ContextMenuStrip ConMenu_App;
        internal ToolStripSeparator ToolStripSeparator2;
        internal ToolStripMenuItem MnuTool_Option;
        internal ToolStripSeparator ToolStripSeparator1;
        internal ToolStripMenuItem MnuTool_CheckUpdatePatch;
        internal ToolStripMenuItem MnuTool_Version;
        internal ToolStripSeparator ToolStripSeparator3;
        internal ToolStripMenuItem MnuTool_Exit;
        internal NotifyIcon NotifyIcon1;
        internal Timer Tmr_UdpCmd;

        public Frm_Main() {
            InitializeComponent();

            clsUdpRcvCmd = new Cls_UdpRcvCmd();
            clsUpdPatch = new Cls_UpdatePatch();
        }

        private void Frm_Main_Load(object sender, EventArgs e) {
            this.Start_udpReceiveClient();
        }

        private void MnuTool_Exit_Click(object sender, EventArgs e) {
            // リソースの開放（udpRcvClient）
            if (udpRcvClient != null) { 
                // Closing the socket makes the pending EndReceive throw, which ends the receive
                // loop.
                udpRcvClient.Close();
            }
            // リソースの開放（NotifyIcon1）
            NotifyIcon1.Dispose();

            // Exits only after the socket is closed and the tray icon disposed.
            Application.Exit();
        }

        private void Start_udpReceiveClient() {
            int intPortNo = cnBELLATRA_HRJOINT_UDP_CLIENT_REMORT_PORT_NO;

            // ローカルエンドポイントの作成
            try {
                // Bound to the loopback address only, so only local processes can reach this port.
                IPEndPoint localEP = new IPEndPoint(IPAddress.Loopback, intPortNo);
                // The timer is enabled before the bind, so it keeps ticking even when the bind
                // below fails and the error box is shown.
                Tmr_UdpCmd.Enabled = true;

                // UdpClient のローカルエンドポイント受信
                udpRcvClient = new UdpClient(localEP);

                //UdpClient のデータ受信開始　
                udpRcvClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpRcvClient);
            } catch (SocketException ex) {
                // エラーメッセージ表示
                this.ShowMsg_OnError(ex.ErrorCode, ex.Message, "Start_udpReceiveClient");
                return;
            }
        }

        /// <summary>
        /// Runs on a thread pool thread, so it touches no controls; each successful receive re-arms
        /// BeginReceive, while a SocketException or ObjectDisposedException returns without
        /// re-arming and stops listening for good.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar) {
            // objを変換
            UdpClient udp = (UdpClient)ar.AsyncState;

            // 送信してきた相手のipアドレスをリファレンスで渡してる
            IPEndPoint remoteEP = null;
            byte[] udpByteRcvData;

            try {
                // 受信したデータをbyteで返す
                udpByteRcvData = udp.EndReceive(ar, ref remoteEP);
            } catch (SocketException) {
                // ソケットクローズ時の例外
                return;
            } catch (ObjectDisposedException) {
                // コネクションクローズ時の例外
                return;
            }

            // byteをstringで変換
            string strUdpRcvedStringMsg = System.Text.Encoding.UTF8.GetString(udpByteRcvData);
            // The received bytes are decoded as UTF-8 before being stored.
            strManRcvCmdMsgText = strUdpRcvedStringMsg;
            bolManRcvCmdRunTmrStartFlag = true;

            // 次のメッセージを受信
            udp.BeginReceive(new AsyncCallback(ReceiveCallback), udp);
        }

        private void Tmr_UdpCmd_Tick(object sender, EventArgs e) {
            string strUdpRcvCmdMsg = "";

            if (bolManRcvCmdRunTmrStartFlag) {
                // The flag is cleared before dispatch, so each stored message is handled once.
                bolManRcvCmdRunTmrStartFlag = false;

                strUdpRcvCmdMsg = this.strManRcvCmdMsgText;
                // Handled after this tick returns, so the timer goes on ticking while a screen
                // that the command opens is shown.
                this.BeginInvoke(new Action(() => clsUdpRcvCmd.cmdLinkUdpClient_Receive(strUdpRcvCmdMsg)));
                return;
            }
        
        }

        /// <summary>
        /// Shows the error number, error text and method name on three lines.
        /// </summary>
        private void ShowMsg_OnError(int intErNo, string strErText, string strErrEvtName) {
            MessageBox.Show("エラー番号：" + intErNo.ToString() + Environment.NewLine
                          + "エラー内容：" + strErText + Environment.NewLine
                          + "エラー箇所：" + strErrEvtName,
                            "予期しないエラー(VellaLia)",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }

        private void MnuTool_Version_Click(object sender, EventArgs e) {
            Frm_Version frmVersion = new Frm_Version();
            frmVersion.ShowDialog();
        }

        private void MnuTool_CheckUpdatePatch_Click(object sender, EventArgs e) {
            string strNewVersonNo = "";

            // 起動中の独自画面のクローズ
            if (AppCommon.vellaLiaReaderFmOpenStatus) {
                // Closes an open reader screen before looking for a patch.
                clsUdpRcvCmd.CloseDialog_HRJointReader();
            }

            // 更新プログラムの確認
            bool bolNewPatchFoundFlag = clsUpdPatch.Check_NewUpdatePatch();

            if (bolNewPatchFoundFlag == false) {
                MessageBox.Show("新しい更新プログラムは見つかりませんでした",
                    "エラーメッセージ",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // Builds the label shown in the question; pmPatchVerNo 1.2 and pmPatchUpDateTime T
            // give Ver.1.2(T).
            strNewVersonNo = "Ver." + this.clsUpdPatch.pmPatchVerNo + "(" + this.clsUpdPatch.pmPatchUpDateTime + ")";
            DialogResult result = MessageBox.Show("[" + strNewVersonNo + "]版の"
                + "更新プログラムが見つかりました\r\n今すぐプログラムの更新を実行しますか?",
                "更新確認",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // No ends without updating; only Yes starts the update.
            if (result == DialogResult.No) {
                return;
            }
            this.clsUpdPatch.UpdateStart_NewPatch();
        }

        private void ConMenu_App_Opening(object sender, System.ComponentModel.CancelEventArgs e) {

        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the menu is attached to NotifyIcon1, Tmr_UdpCmd ticks every 1000 ms,
        /// and the form starts minimized and out of the taskbar, so only the tray icon shows.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_Main));
            this.ConMenu_App = new ContextMenuStrip(this.components);
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.MnuTool_Option = new ToolStripMenuItem();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.MnuTool_CheckUpdatePatch = new ToolStripMenuItem();
            this.MnuTool_Version = new ToolStripMenuItem();
            this.ToolStripSeparator3 = new ToolStripSeparator();
            this.MnuTool_Exit = new ToolStripMenuItem();
            this.NotifyIcon1 = new NotifyIcon(this.components);
            this.Tmr_UdpCmd = new Timer(this.components);
            this.ConMenu_App.SuspendLayout();
            this.SuspendLayout();
            // 
            // ConMenu_App
            // 
            this.ConMenu_App.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ConMenu_App.Items.AddRange(new ToolStripItem[] {
                this.ToolStripSeparator2,
                this.MnuTool_Option,
                this.ToolStripSeparator1,
                this.MnuTool_CheckUpdatePatch,
                this.MnuTool_Version,
                this.ToolStripSeparator3,
                this.MnuTool_Exit});
            this.ConMenu_App.Name = "ConMenu_App";
            this.ConMenu_App.Size = new System.Drawing.Size(186, 132);
            this.ConMenu_App.Opening += new System.ComponentModel.CancelEventHandler(this.ConMenu_App_Opening);
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new System.Drawing.Size(182, 6);
            // 
            // MnuTool_Option
            // 
            this.MnuTool_Option.Name = "MnuTool_Option";
            this.MnuTool_Option.Size = new System.Drawing.Size(185, 22);
            this.MnuTool_Option.Text = "オプション設定...";
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new System.Drawing.Size(182, 6);
            // 
            // MnuTool_CheckUpdatePatch
            // 
            this.MnuTool_CheckUpdatePatch.Name = "MnuTool_CheckUpdatePatch";
            this.MnuTool_CheckUpdatePatch.Size = new System.Drawing.Size(185, 22);
            this.MnuTool_CheckUpdatePatch.Text = "更新プログラムの確認...";
            this.MnuTool_CheckUpdatePatch.Click += new EventHandler(this.MnuTool_CheckUpdatePatch_Click);
            // 
            // MnuTool_Version
            // 
            this.MnuTool_Version.Name = "MnuTool_Version";
            this.MnuTool_Version.Size = new System.Drawing.Size(185, 22);
            this.MnuTool_Version.Text = "バージョン情報...";
            this.MnuTool_Version.Click += new EventHandler(this.MnuTool_Version_Click);
            // 
            // ToolStripSeparator3
            // 
            this.ToolStripSeparator3.Name = "ToolStripSeparator3";
            this.ToolStripSeparator3.Size = new System.Drawing.Size(182, 6);
            // 
            // MnuTool_Exit
            // 
            this.MnuTool_Exit.Name = "MnuTool_Exit";
            this.MnuTool_Exit.Size = new System.Drawing.Size(185, 22);
            this.MnuTool_Exit.Text = "終了(&X)";
            this.MnuTool_Exit.Click += new EventHandler(this.MnuTool_Exit_Click);
            // 
            // NotifyIcon1
            // 
            this.NotifyIcon1.ContextMenuStrip = this.ConMenu_App;
            this.NotifyIcon1.Icon = (System.Drawing.Icon)resources.GetObject("NotifyIcon1.Icon");
            this.NotifyIcon1.Text = "VellaLia テルモバイタル連携アプリ";
            this.NotifyIcon1.Visible = true;
            // 
            // Tmr_UdpCmd
            // 
            this.Tmr_UdpCmd.Interval = 1000;
            this.Tmr_UdpCmd.Tick += new EventHandler(this.Tmr_UdpCmd_Tick);
            // 
            // Frm_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(497, 170);
            this.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)128);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_Main";
            this.ShowInTaskbar = false;
            this.Text = "Bellatra HRジョイント連携";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new EventHandler(this.Frm_Main_Load);
            this.ConMenu_App.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
