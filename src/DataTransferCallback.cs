/// <summary>
/// Callback signature that receives one ServerTransportData and returns nothing.
/// </summary>
public delegate void DataTransferCallback(ServerTransportData data);
