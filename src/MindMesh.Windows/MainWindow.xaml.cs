/*
 * Hosts a WebView2 page and saves the exports it asks for as JSON files on the desktop. Once the
 * window has loaded, the WebView2 core is initialized and the message handler is attached; only
 * then is the page address set, so the handler is in place before the page runs. A message whose
 * "type" is "export" has its "data" base64-decoded to UTF-8 text and saved. The result goes back
 * to the page as a nativeDownloadCompleted or nativeDownloadError window event.
 */
using System.Text;
using System.Text.Json;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace MindMesh.Windows;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        Loaded += async (_, _) =>
        {
            await Web.EnsureCoreWebView2Async();

            Web.CoreWebView2.WebMessageReceived += async (_, e) =>
            {
                try
                {
                    // A message that is not a JSON object with a string "type" throws here and is
                    // dropped by the empty catch; other types are ignored.
                    using var doc = JsonDocument.Parse(e.WebMessageAsJson);
                    var type = doc.RootElement.GetProperty("type").GetString();
                    if (type == "export")
                    {
                        var data = doc.RootElement.GetProperty("data").GetString() ?? "";
                        await ExportToFileAsync(data);
                    }
                }
                catch
                {
                }
            };

            // A value in MINDMESH_APP_URL replaces the default address.
            Web.Source = new Uri(Environment.GetEnvironmentVariable("MINDMESH_APP_URL") ?? "https://mindmesh.example/app/");
        };
    }

    private async Task ExportToFileAsync(string jsonData)
    {
        try
        {
            // Decode base64
            var bytes = Convert.FromBase64String(jsonData);
            var content = Encoding.UTF8.GetString(bytes);

            // Get desktop path
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The name uses local time to the second, so two exports within the same second get
            // the same name.
            var fileName = $"syndrome-{DateTime.Now:yyyyMMdd-HHmmss}.json";
            var filePath = Path.Combine(desktopPath, fileName);

            // Check if file exists, ask for confirmation
            if (File.Exists(filePath))
            {
                var result = MessageBox.Show($"File {fileName} already exists. Overwrite?", "File Exists", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes)
                {
                    // User declined overwriting, so a new unique filename is used instead
                    fileName = $"syndrome-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}.json";
                    filePath = Path.Combine(desktopPath, fileName);
                }
            }

            // Write file
            await File.WriteAllTextAsync(filePath, content, Encoding.UTF8);

            // Send confirmation back to web
            var js = $"window.dispatchEvent(new CustomEvent('nativeDownloadCompleted', {{ detail: {{ filename: {JsonSerializer.Serialize(fileName)}, path: {JsonSerializer.Serialize(filePath)} }} }}));";
            await Web.CoreWebView2.ExecuteScriptAsync(js);
        }
        catch (Exception ex)
        {
            // Tell web about error
            var js = $"window.dispatchEvent(new CustomEvent('nativeDownloadError', {{ detail: {JsonSerializer.Serialize(ex.Message)} }}));";
            await Web.CoreWebView2.ExecuteScriptAsync(js);
        }
    }
}
