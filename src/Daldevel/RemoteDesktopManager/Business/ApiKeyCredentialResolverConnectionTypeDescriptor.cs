/*
 * Describes the API-key credential type to the rest of the application. It supplies the resolver
 * that turns a stored API ID and key into a user name and password, and offers a single custom
 * clipboard action that copies the key. It also renders the ID, key and URL as HTML rows for
 * export. All three clipboard methods follow one rule: index 0 is the only custom action, and any
 * other index is ignored or yields null.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ApiKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ApiKeyCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_ApiKey, CredentialResolverConnectionType.ApiKey, SvgNames.ApiKey)
        {

        }

        /// <summary>
        /// Each call returns a new resolver bound to the given credentials object.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialApiKeyResolver(credentialsConnection);
        }
        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            // Only slot 0 exists, which matches GetCustomClipboardSvgName and
            // GetCustomClipboardText returning null for every other index.
            if (index != 0)
                return;

            Kernel.ClipboardService.Copy(connection.Credentials.APIKey);
            // After copying, the copy is recorded against the connection under the API key label,
            // and a tray tooltip reports it.
            Kernel.DataEntryConnectionTypeService.TouchCopyCustomData(connection, Properties.UIResources.lblApiKey);

            Kernel.TrayNotifierService.ShowStatusToolTip(MsgResources.ClipboardNotification, String.Format(MsgResources.CustomDataCopiedInTheClipboard, Properties.UIResources.lblApiKey), Managers.ImageResources.GetSvgLargeImage(SvgNames.CopyApiKey));
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            var sb = new System.Text.StringBuilder();
            Kernel.HtmlExportService.WriteRow("APIID", Properties.UIResources.lblApiID, connection.Credentials.APIID, sb, true);
            // The key goes through the password row writer, which also receives the export
            // parameters; the ID is written as a plain row and the URL as a link.
            Kernel.HtmlExportService.WriteRowPassword("APIKey", Properties.UIResources.lblApiKey, connection.Credentials.APIKey, parameters, sb, true);
            Kernel.HtmlExportService.WriteRowHref("APIUrl", Properties.UIResources.lblUrl, connection.Credentials.APIUrl, sb);

            return sb.ToString();
        }

        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {
            if (index != 0)
                return null;

            return SvgNames.CopyApiKey;
        }

        public override string GetCustomClipboardText(Connection connection, int index)
        {
            if (index != 0)
                return null;

            return Properties.UIResources.mnuClipboardApiKey;
        }
    }


}
