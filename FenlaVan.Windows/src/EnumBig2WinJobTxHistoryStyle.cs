/*
 * Names the three periods a job transaction history can cover: today, yesterday or the last week.
 */
namespace FenlaVan.Windows
{
public enum EnumBig2WinJobTxHistoryStyle {
    Today,
    Yesterday,
    Week,
}
}
