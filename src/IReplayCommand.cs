/*
 * Contract for replay commands that save to and load from dictionaries, take a player model, and
 * execute.
 */
using System.Collections.Generic;

public interface IReplayCommand {
	int id {
		get;
		set;
	}

	Dictionary<string, object> GetSaveObject();

	void LoadObject(object data);

	void Execute();

	void SetPlayerModel(PlayerModel pm);

	string GetCommandType();
}
