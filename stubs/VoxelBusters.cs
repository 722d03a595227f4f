// Stand-in for the VoxelBusters native plugins (alerts, store links, sharing, notifications and
// in-app billing). Each service prints what it would show; an alert waits for the host's answer.
// Billing hands out the products of the settings asset (Resources/NPSettings) and answers every
// purchase unpaid (FAILED); a restore returns nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    [Flags]
    public enum NotificationType { Badge = 1, Sound = 2, Alert = 4 }

    public enum eShareOptions { }
    public enum eShareResult { CLOSED }
    public enum eBillingTransactionState { PURCHASED, FAILED, RESTORED, REFUNDED }
    public enum eBillingTransactionVerificationState { NOT_CHECKED, FAILED }

    public class BillingProduct
    {
        public string ProductIdentifier;
        public string Price;

        public override string ToString() => ProductIdentifier + " " + Price;
    }

    public class BillingTransaction
    {
        public string ProductIdentifier;
        public eBillingTransactionState TransactionState;
        public eBillingTransactionVerificationState VerificationState;
        public DateTime TransactionDateUTC = DateTime.UtcNow;
        public DateTime TransactionDateLocal = DateTime.Now;
        public string TransactionIdentifier;
        public string TransactionReceipt;
        public string Error;
    }

    public class Billing
    {
        public delegate void ProductsRequestCompletion(BillingProduct[] _regProductsList, string _error);
        public delegate void TransactionResponse(BillingTransaction[] _transactionList, string _error);

        public static event ProductsRequestCompletion DidFinishProductsRequestEvent;
        public static event TransactionResponse DidReceiveTransactionInfoEvent;

        public bool enabled = true;

        public void RequestForBillingProducts(BillingProduct[] products)
        {
            Console.WriteLine("Billing products requested: " + products.Length);
            // The given products come straight back with no store asked; the plugin looks them up
            // in the store and answers later with the store's details.
            DidFinishProductsRequestEvent?.Invoke(products, null);
        }

        public void BuyProduct(string productId)
        {
            Console.WriteLine("Billing purchase " + productId + ": unpaid");
            BillingTransaction unpaid = new BillingTransaction
            {
                ProductIdentifier = productId,
                TransactionState = eBillingTransactionState.FAILED,
                VerificationState = eBillingTransactionVerificationState.NOT_CHECKED,
                Error = "unpaid"
            };
            DidReceiveTransactionInfoEvent?.Invoke(new[] { unpaid }, "unpaid");
        }

        public void RestoreCompletedTransactions()
        {
            Console.WriteLine("Billing restore: nothing to restore");
            DidReceiveTransactionInfoEvent?.Invoke(new BillingTransaction[0], null);
        }
    }

    public class ShareSheet
    {
        public string Text;
        public string URL;
        public eShareOptions[] ExcludedShareOptions;

        /// <summary>
        /// The image is dropped here; the plugin's share sheet shares it along with the text.
        /// </summary>
        public void AttachImage(Texture2D image) { }
    }

    public class UI
    {
        public delegate void AlertDialogCompletion(string _buttonPressed);

        AlertDialogCompletion pending;

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, AlertDialogCompletion onCompletion)
        {
            Console.WriteLine("Alert: " + title + " / " + message + " [" + string.Join("|", buttons) + "]");
            pending = onCompletion;
        }

        public void SetPopoverPointAtLastTouchPosition() { }

        internal void Answer(string button)
        {
            AlertDialogCompletion callback = pending;
            pending = null;
            if (callback != null) Host.Run(() => callback(button));
        }
    }

    public class Utility
    {
        public readonly List<string> OpenedStoreLinks = new List<string>();

        public void OpenStoreLink(string applicationId)
        {
            Console.WriteLine("Store link " + applicationId);
            OpenedStoreLinks.Add(applicationId);
        }
    }

    public class Sharing
    {
        public readonly List<string> Shared = new List<string>();

        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Console.WriteLine("Share: " + sheet.Text + " " + sheet.URL);
            Shared.Add(sheet.Text);
            onCompletion(eShareResult.CLOSED);
        }
    }

    public class NotificationService
    {
        public void RegisterNotificationTypes(NotificationType types) => Console.WriteLine("Notifications: " + types);
    }

    /// <summary>Reads the settings asset: the store identifier and the billing products.</summary>
    public static class NPSettings
    {
        public class ApplicationSettings { public string StoreIdentifier; }
        public class BillingSettings { public BillingProduct[] Products; }

        static XElement Asset => XElement.Parse(((TextAsset)Resources.Load("NPSettings")).text);

        public static ApplicationSettings Application => new ApplicationSettings { StoreIdentifier = (string)Asset.Attribute("storeIdentifier") };

        public static BillingSettings Billing => new BillingSettings
        {
            Products = Asset.Elements("product")
                .Select(p => new BillingProduct { ProductIdentifier = (string)p.Attribute("id"), Price = (string)p.Attribute("price") })
                .ToArray()
        };
    }
}

namespace VoxelBusters.Utility
{
    // The scripts import this namespace but use none of its helpers.
    static class Namespace { }
}

// The plugin's entry point stands in the global namespace.
public static class NPBinding
{
    public static VoxelBusters.NativePlugins.UI UI { get; } = new VoxelBusters.NativePlugins.UI();
    public static VoxelBusters.NativePlugins.Utility Utility { get; } = new VoxelBusters.NativePlugins.Utility();
    public static VoxelBusters.NativePlugins.Billing Billing { get; } = new VoxelBusters.NativePlugins.Billing();
    public static VoxelBusters.NativePlugins.Sharing Sharing { get; } = new VoxelBusters.NativePlugins.Sharing();
    public static VoxelBusters.NativePlugins.NotificationService NotificationService { get; } = new VoxelBusters.NativePlugins.NotificationService();
}
