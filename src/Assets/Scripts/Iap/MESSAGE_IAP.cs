// What the IAP manager answers (the names are sent as analytics strings)
public enum MESSAGE_IAP
{
	iap_ready,
	purchased,
	err_init,
	err_exception,
	err_product_nofound,
	err_transiction,
	err_user_cancelled,
	err_payment_declined,
	err_restore_nosupport
}
