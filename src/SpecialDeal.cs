/*
 * Holds one special deal's data in a value type: its package and kill-stat keys, three label
 * texts, a required age, and a start and end date.
 */
using System;

public struct SpecialDeal
{
    public int                  id;
    public TagEnum              packageKey;
    public TagEnum              killStat;
    public string               buyButtonLabel;
    public string               titleLabel;
    public string               bodyLabel;
    public int                  ageReq;
    public DateTime				startDate;
    public DateTime				endDate;

    /// <summary>
    /// Assigns every field, as a struct constructor with parameters must do before it returns.
    /// </summary>
    public SpecialDeal(int id,
                        TagEnum packageKey,
                        TagEnum killStat,
                        string buyButtonLabel,
                        string titleLabel,
                        string bodyLabel,
                        int ageReq,
	                    DateTime startDate,
	                    DateTime endDate)
    {
        this.id                 = id;
        this.packageKey         = packageKey;
        this.killStat           = killStat;
        this.buyButtonLabel     = buyButtonLabel;
        this.titleLabel         = titleLabel;
        this.bodyLabel          = bodyLabel;
        this.ageReq             = ageReq;
	    this.startDate          = startDate;
	    this.endDate            = endDate;
    }
}
