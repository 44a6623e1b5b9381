/*
 * Shows message boxes owned by the current main window. The launch confirmation is a Yes/No box
 * listing the file name, path and SHA-256, with optional lines for flexible mode and for changed
 * content. The alert is a warning box with an OK button.
 */
using System.Text;
using System.Windows;
using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services.Platform;

/// <summary>
/// Message boxes owned by the application's main window.
/// </summary>
public sealed class MessageBoxUserInteraction : IUserInteraction
{
    /// <inheritdoc />
    public bool ConfirmLaunch(LaunchConfirmation confirmation)
    {
        var message = new StringBuilder()
            .AppendLine("La licence a été revalidée auprès du serveur et le programme a été vérifié.")
            .AppendLine()
            .AppendLine($"Programme : {confirmation.FileName}")
            .AppendLine($"Emplacement : {confirmation.FullPath}")
            .AppendLine($"SHA-256 : {confirmation.Sha256}")
            .AppendLine();

        if (confirmation.IsFlexibleMode)
        {
            message.AppendLine("Mode flexible : ce fichier n'est pas contrôlé par une liste blanche.");
        }

        // A changed file both adds a warning line here and switches the box icon from Question to
        // Warning below.
        if (confirmation.ChangedSinceDetection)
        {
            message.AppendLine("ATTENTION : le contenu de ce fichier a changé depuis son apparition dans la liste.");
        }

        message.AppendLine().Append("Voulez-vous le lancer maintenant ?");

        // No is the default button, so pressing Enter declines; the method returns true only when
        // Yes is chosen.
        return MessageBox.Show(Application.Current.MainWindow, message.ToString(),
            "Confirmer le lancement", MessageBoxButton.YesNo,
            confirmation.ChangedSinceDetection ? MessageBoxImage.Warning : MessageBoxImage.Question,
            MessageBoxResult.No) == MessageBoxResult.Yes;
    }

    /// <inheritdoc />
    public void ShowAlert(string title, string message)
    {
        MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK,
            MessageBoxImage.Warning);
    }
}
