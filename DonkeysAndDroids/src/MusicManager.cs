/*
 * Plays background music and sound effects through three AudioStreamPlayer nodes that Init creates
 * and adds under main. Music alternates between two players: each PlaySong call starts the new
 * song on the idle player and fades it in while the playing one fades out over one second. Effects
 * all share one player, and each Play overload maps its argument to a resource path. Init must run
 * before any other call.
 */
using System;
using Godot;

using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Pois;

public class MusicManager
{
	public enum ESong
	{
		MetaGame,
		Shop,
		CoreLoop,
		Scoring,
	}
	
	/// <summary>
	/// True when m_Player1 carries the current song. It starts false, so the first song goes to
	/// m_Player1.
	/// </summary>
	private bool m_Player1Current;
	private AudioStreamPlayer m_Player1;
	private AudioStreamPlayer m_Player2;
	/// <summary>
	/// Starts outside the enum's values, so the first PlaySong call never matches and always starts
	/// music.
	/// </summary>
	private ESong m_Song = (ESong)(-1);
	private AudioStreamPlayer m_SfxPlayer;
	private SceneTree m_Tree;

	/// <summary>
	/// Main is the parent of the three players, and main's tree is kept for creating tweens.
	/// </summary>
	public void Init(Main main)
	{
		m_Player1 = new AudioStreamPlayer { Bus = "Music" };
		main.AddChild(m_Player1);
		m_Player2 = new AudioStreamPlayer { Bus = "Music" };
		main.AddChild(m_Player2);
		m_SfxPlayer = new AudioStreamPlayer { Bus = "Sfx" };
		main.AddChild(m_SfxPlayer);
		m_Tree = main.GetTree();
	}

	public void PlaySong(ESong song)
	{
		if (m_Song == song) return;

		var tween = m_Tree.CreateTween();
		// Parallel mode runs the fade-out and fade-in at the same time rather than one after the
		// other.
		tween.SetParallel();
		
		m_Song = song;
		if (m_Player1Current) CrossFade(m_Player1, m_Player2, song, tween);
		else CrossFade(m_Player2, m_Player1, song, tween);

		// The player that just received the new song becomes the current one for the next call.
		m_Player1Current = !m_Player1Current;
	}

	private static void EnableLooping(AudioStream stream)
	{
		switch (stream)
		{
			// Other stream types keep their own loop setting.
			case AudioStreamOggVorbis ogg:
				ogg.Loop = true;
				break;
			case AudioStreamMP3 mp3:
				mp3.Loop = true;
				break;
			case AudioStreamWav wav:
				wav.LoopMode = AudioStreamWav.LoopModeEnum.Forward;
				break;
		}
	}

	public void Play(EModifierId modifier)
	{
		// Modifiers without an entry load nothing and stay silent, where the other overloads
		// throw.
		m_SfxPlayer.Stream = ResourceLoader.Load<AudioStream>(modifier switch
		{
			EModifierId.Corrupt => "uid://dnc8ksbbt8rxg",
			EModifierId.Unreliable => "uid://b8cgqw2meefkw",
			EModifierId.RaceCondition => "uid://c5061hog183xe",
			EModifierId.Throttled => "uid://djkcjn5niyhje",
			EModifierId.Effective => "uid://7toyoaj4xv5t",
			EModifierId.Optimized => "uid://cij77w63o5ahu",
			EModifierId.Efficient => "uid://iccli4sklikc",
			EModifierId.Persistent => "uid://bmkqvi2y64wxk",
			_ => null
		});
		if (m_SfxPlayer.Stream != null) m_SfxPlayer.Play();
	}

	public void Play(ESound sound)
	{
		m_SfxPlayer.Stream = ResourceLoader.Load<AudioStream>(sound switch
		{
			ESound.Energy => "uid://prjkw6o6m53s",
			ESound.Carry => "uid://taabst8vqf07",
			ESound.Delivery => "uid://cr7ajk4lac6e0",
			ESound.TapeLength => "uid://bvt2nl4geonil",
			ESound.Hand => "uid://bu2tncw11cgqt",
			ESound.Program => "uid://6cqu6nualhm2",
			ESound.Card => "uid://b7508mnlvtm26",
			ESound.Rest => "uid://bp1dme3dnek76",
			ESound.EnergyLose => "res://sounds/energy-lose.wav",
			_ => throw new ArgumentOutOfRangeException(nameof(sound), sound, null)
		});
		// Because all effects share one player, starting a sound replaces and cuts off the
		// previous one.
		m_SfxPlayer.Play();
	}

	public void Play(ECellType cellType)
	{
		m_SfxPlayer.Stream = ResourceLoader.Load<AudioStream>(cellType switch
		{
			ECellType.Grass => "uid://xc27unw7jisd",
			ECellType.Dry => "uid://b1licxrv5a5kx",
			ECellType.Fertile => "uid://ufefxts5f0op",
			ECellType.Mud => "uid://bkr83d0ylrgoh",
			ECellType.Blocked => "uid://fvia4q78bwmj",
			ECellType.Rocky => "uid://c22k1uvleut6w",
			_ => throw new ArgumentOutOfRangeException(nameof(cellType), cellType, null)
		});
		m_SfxPlayer.Play();
	}

	public void Play(Poi poi)
	{
		m_SfxPlayer.Stream = ResourceLoader.Load<AudioStream>(poi switch
		{
			Crate => "uid://2g4nuqy03if5",
			Shed => "uid://bv03vbh5us6ym",
			Tower => "uid://dqolgkxab6gfy",
			Donkey => "uid://bg8eu2auayu2k",
			Avatar => "uid://nw8iofm1vaj8",
			_ => throw new NotImplementedException()
		});
		m_SfxPlayer.Play();
	}

	public enum ESound
	{
		Energy,
		Carry,
		Delivery,
		TapeLength,
		Hand,
		Program,
		Card,
		Rest,
		EnergyLose,
	}
	
	private void CrossFade(AudioStreamPlayer player1, AudioStreamPlayer player2, ESong song, Tween tween)
	{
		var stream = GetStream(song);
		EnableLooping(stream);
		player2.Stream = stream;
		// The incoming player starts silent, also on its first use, so the new song fades in.
		player2.VolumeDb = -80.0f;
		player2.Play();
		
		// The outgoing player is only faded to -80 dB, not stopped, and keeps playing until the
		// next crossfade gives it a new stream.
		tween.TweenProperty(player1, "volume_db", -80.0f, 1.0f)
			.SetEase(Tween.EaseType.In)
			.SetTrans(Tween.TransitionType.Sine);
		tween.TweenProperty(player2, "volume_db", 0.0f, 1.0f)
			.SetEase(Tween.EaseType.Out)
			.SetTrans(Tween.TransitionType.Expo);
	}

	/// <summary>
	/// The resource is loaded on every call. An unmapped song throws before any player changes.
	/// </summary>
	private AudioStream GetStream(ESong song) => ResourceLoader.Load<AudioStream>(song switch
	{
		ESong.MetaGame => "uid://bnrm544axjxoi",
		ESong.Shop => "uid://62fyj028yf7w",
		ESong.CoreLoop => "uid://5w305h2two2l",
		ESong.Scoring => "uid://b4qv7oicdvqg6",
		_ => throw new NotImplementedException()
	});
}
